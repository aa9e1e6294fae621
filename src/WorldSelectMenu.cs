using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Menu that lays the worlds out in a horizontal row. listPosition is the scroll offset from
/// currentSelectedWorld, kept within [-0.5, 0.5] once a scroll crosses halfway to a neighbour.
/// </summary>
public class WorldSelectMenu : MonoBehaviour
{
    public Vector3 origin
    {
        get
        {
            return Game.startCharacterOffset + transform.position;
        }
    }

    public Vector3 desiredCameraPosition
    {
        get
        {
            return origin + cameraPositionOffset;
        }
    }

    public Vector3 desiredCameraLookat
    {
        get
        {
            return origin + cameraLookatOffset;
        }
    }

    /// <summary>
    /// Spacing grows with width on landscape screens so neighbours stay off-screen. For example,
    /// aspect 1.5 gives 1.5 × m_distanceBetweenWorlds; portrait uses the base value.
    /// </summary>
    public float distanceBetweenWorlds
    {
        get
        {
            float result = this.m_distanceBetweenWorlds;
            if (Game.aspectRatio > 1f)
            {
                result *= Game.aspectRatio;
            }
            return result;
        }
    }

    public LightingState lightingState
    {
        // Blends the midday lighting of the two worlds on either side of the scroll position.
        get
        {
            World clampedElementOrDefault = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld);
            World clampedElementOrDefault2 = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld + 1);
            float num = this.listPosition;
            // A negative offset means the left neighbour is coming into view, so the pair shifts
            // down one and the factor moves into [0, 1]. For example, -0.3 becomes a blend of
            // (world-1, world) at 0.7.
            if (num < 0f)
            {
                clampedElementOrDefault2 = clampedElementOrDefault;
                clampedElementOrDefault = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld - 1);
                num += 1f;
            }
            LightingState settings = clampedElementOrDefault.weathers[0].midday.settings;
            LightingState settings2 = clampedElementOrDefault2.weathers[0].midday.settings;
            // Locked worlds render at half colour, with alpha put back to 1 after the multiply.
            if (!clampedElementOrDefault.IsUnlockedOrIsCurrentChallengeWorld())
            {
                settings.globalColoring *= 0.5f;
                settings.globalColoring.a = 1f;
            }
            if (!clampedElementOrDefault2.IsUnlockedOrIsCurrentChallengeWorld())
            {
                settings2.globalColoring *= 0.5f;
                settings2.globalColoring.a = 1f;
            }
            // Fog alpha and night lights are zeroed so the menu always shows plain daylight.
            Color fogColor = settings.fogColor;
            fogColor.a = 0f;
            settings.fogColor = fogColor;
            Color fogColor2 = settings2.fogColor;
            fogColor2.a = 0f;
            settings2.fogColor = fogColor2;
            settings.nightLightAmount = 0f;
            settings2.nightLightAmount = 0f;
            LightingState result = LightingState.Lerp(settings, settings2, num);
            // The effect can't be blended, so the nearer world's effect wins.
            result.effect = ((num < 0.5f) ? settings.effect : settings2.effect);
            return result;
        }
    }

    public float velocity { get; private set; }

    public int currentSelectedWorld { get; set; }

    /// <summary>
    /// Makes per-frame damping independent of frame rate: 0.9 per frame at 60 fps, or 0.81 per
    /// frame at 30 fps.
    /// </summary>
    private static float GetFrictionForDt(float friction)
    {
        return Mathf.Pow(friction, Time.deltaTime * 60f);
    }

    public void Start()
    {
    }

    public void UpdateMenu()
    {
        // The menu only shows in the second half of its transition: an amount of 0.75 maps to 0.5.
        float num = Mathf.InverseLerp(0.5f, 1f, Game.Instance.worldSelectMenuAmount);
        float num2 = Mathf.InverseLerp(0.5f, 1f, Game.Instance.worldSelectMenuAmount + Game.Instance.challengePrepareMenuAmount);
        float num3 = num;
        if (this.enterGameWhenWorldIsLoaded)
        {
            this.hideMenuButtons = true;
            if (Game.Instance.levelChunks.allChunksAreLoaded)
            {
                Game.Instance.menuState = MenuState.Gameplay;
                this.enterGameWhenWorldIsLoaded = false;
            }
        }
        if (this.hideMenuButtons)
        {
            // After a level load the buttons stay hidden. The factor falls from 1 to 0 over the
            // first 0.25 s.
            num3 = Mathf.Min(num3, Mathf.InverseLerp(0.25f, 0f, Game.unscaledTime - Game.Instance.unscaledTimeOfLevelLoad));
            if (Game.Instance.IsInWorldSelect)
            {
                if (SteppyChallenges.currentChallengeInfo.world == null)
                {
                    this.currentSelectedWorld = Inventory.Instance.SelectedWorldType.Value;
                }
                this.hideMenuButtons = false;
                if (this.switchToWorld != WorldType.AllWorlds)
                {
                    for (int i = 0; i < World.worlds.Length; i++)
                    {
                        World world = World.worlds[i];
                        if (!world.HasBeenSeen && world.IsUnlocked() && world.worldType == this.switchToWorld)
                        {
                            // Offset from the saved world to the newly unlocked one. It is only
                            // applied once the menu is fully in.
                            this.switchWorldUnlock = i - Inventory.Instance.SelectedWorldType.Value;
                            break;
                        }
                    }
                }
                this.switchToWorld = WorldType.AllWorlds;
            }
        }
        bool flag = num > 0f;
        if (!Game.Instance.IsInWorldSelect && Game.Instance.anySelectionMenuInAmount < 0.75f)
        {
            flag = false;
        }
        this.uiCanvas.SetActive(flag);
        if (this.challengesPrepareCanvas != null)
        {
            float num4 = Mathf.InverseLerp(0.5f, 1f, Game.Instance.challengePrepareMenuAmount);
            bool active = num4 > 0f && SteppyChallenges.currentChallengeInfo.IsValidChallenge && !SteppyChallenges.currentChallengeInfo.hasPerformedInChallenge;
            if (!Game.Instance.IsInChallengePrepare && Game.Instance.anySelectionMenuInAmount < 0.75f)
            {
                active = false;
            }
            this.challengesPrepareCanvas.SetActive(active);
        }
        bool hasPlayerDied = Game.Instance.HasPlayerDied;
        if (hasPlayerDied)
        {
            base.transform.position = Vector3.forward * (Game.Instance.mainMenuCameraLookat.z + 2f);
        }
        else
        {
            base.transform.position = Vector3.forward * Game.Instance.characterSpawnOffsetInChunk;
        }
        this.bottomOffset.gameObject.SetActive(num3 > 0f);
        this.bottomOffset.anchorMin = new Vector2(0f, Game.GetDistanceForTimeHalfInverted(num3) - 1f);
        this.bottomOffset.anchorMax = new Vector2(1f, Game.GetDistanceForTimeHalfInverted(num3));
        this.topOffset.anchorMin = new Vector2(0f, 1f - Game.GetDistanceForTimeHalfInverted(num));
        this.topOffset.anchorMax = new Vector2(1f, 2f - Game.GetDistanceForTimeHalfInverted(num));
        bool flag2 = num == 1f;
        Vector3 mousePosition = Input.mousePosition;
        // Converts to viewport units. Clamping to width-1 keeps x below 1.
        mousePosition.x = Mathf.Clamp(mousePosition.x, 0f, (float)(Screen.width - 1)) / (float)Screen.width;
        mousePosition.y = Mathf.Clamp(mousePosition.y, 0f, (float)(Screen.height - 1)) / (float)Screen.height;
        Vector3 b = Vector3.zero;
        bool flag3 = false;
        if (Game.Instance.IsInputHeld)
        {
            if (Game.Instance.IsInWorldSelect)
            {
                if (flag2)
                {
                    flag3 = true;
                }
            }
        }
        Vector3 up = Vector3.left;
        Vector3 rhs = Vector3.forward;
        float num5 = this.origin.z;
        if (flag3)
        {
            // Projects the finger's screen column onto the row of worlds. The plane holds the
            // camera and that vertical column; the ray runs along the row at height 1. The hit is
            // converted to list units.
            Ray ray = Camera.main.ViewportPointToRay(new Vector3(mousePosition.x, 0f, 0f));
            Ray ray2 = Camera.main.ViewportPointToRay(new Vector3(mousePosition.x, 0.5f, 0f));
            Ray ray3 = Camera.main.ViewportPointToRay(new Vector3(mousePosition.x, 1f, 0f));
            Vector3 normalized = Vector3.Cross((ray.GetPoint(1f) - ray3.GetPoint(1f)).normalized, ray2.direction).normalized;
            Plane plane = new Plane
            {
                normal = normalized
            };
            plane.SetNormalAndPosition(normalized, ray2.origin);
            Ray ray4 = new Ray(up * -20f + Vector3.up + rhs * num5, up);
            float num6 = 0f;
            if (plane.Raycast(ray4, out num6))
            {
                Vector3 point = ray4.GetPoint(num6);
                point.y = 0f;
                b.x = Vector3.Dot(point, up) / this.distanceBetweenWorlds;
            }
            // Plane at z == origin.z, used to find the finger's height at the row.
            Plane plane2 = new Plane(rhs, -num5);
            Ray ray5 = Camera.main.ViewportPointToRay(new Vector3(mousePosition.x, mousePosition.y, 0f));
            float num7 = 0f;
            if (plane2.Raycast(ray5, out num7))
            {
                b.y = ray5.GetPoint(num7).y;
            }
        }
        // A new press is ignored while an unlock auto-scroll is pending.
        bool flag4 = flag3 && !this.inputWasOn && this.switchWorldUnlock == 0;
        bool flag5 = !flag3 && this.inputWasOn;
        this.inputWasOn = flag3;
        if (flag4)
        {
            this.startTouchPos = b;
            this.totalMouseMoveDistance = 0f;
            this.previousMousePosition = mousePosition;
        }
        if (flag3)
        {
            this.totalMouseMoveDistance += (mousePosition - this.previousMousePosition).magnitude;
            this.previousMousePosition = mousePosition;
            if (!this.inputTaken)
            {
                // Dragging starts after 1/32 of the screen of finger travel. It also starts right
                // away when a press catches a list that is still coasting from a drag more than
                // 0.0125 worlds from rest.
                if (this.totalMouseMoveDistance > 0.03125f || (flag4 && this.lastMoveWasFromDrag && (Math.Abs(this.velocity * (1f / WorldSelectMenu.frictionLog)) > 0.0125f)))
                {
                    this.velocity = 0f;
                    for (int j = 0; j < this.velocities.Length; j++)
                    {
                        this.velocities[j] = 0f;
                    }
                    this.listPositionWhenTouchingStarted = this.listPosition;
                    this.inputTaken = true;
                }
            }
        }
        // Velocity is measured in list units per 1/120 s tick.
        float num8 = Time.deltaTime * 120f;
        if (flag3 && this.inputTaken)
        {
            float num9 = this.listPosition;
            // Lerp by 0.3 smooths the follow so the list trails the finger.
            this.listPosition = Mathf.Lerp(this.listPosition, this.listPositionWhenTouchingStarted + (this.startTouchPos.x - b.x), 0.3f);
            float num10 = (this.listPosition - num9) / num8;
            this.velocity = num10;
            this.velocities[0] = this.velocity;
            // Averages this frame's velocity with the previous three samples, so one jittery frame
            // doesn't decide the release fling.
            for (int k = this.velocities.Length - 1; k >= 1; k--)
            {
                this.velocity += this.velocities[k];
                this.velocities[k] = this.velocities[k - 1];
            }
            this.velocity /= (float)this.velocities.Length;
        }
        else
        {
            if (flag5)
            {
                // Velocity decays as e^(frictionLog·t), so the remaining coast distance is
                // -velocity/frictionLog. This is the rest position if nothing intervenes.
                float num11 = this.listPosition - this.velocity * (1f / WorldSelectMenu.frictionLog);
                int num12 = Mathf.RoundToInt(num11);
                // A fast flick that would settle back on the same world still moves one world. The
                // threshold shrinks on wide screens.
                if (this.inputTaken && num12 == 0 && Mathf.Abs(this.velocity) > this.minVelocityThreshold / Mathf.Max(1f, Game.aspectRatio))
                {
                    num12 = (int)Mathf.Sign(this.velocity);
                }
                this.lastMoveWasFromDrag = this.inputTaken;
                if (this.inputTaken)
                {
                    this.inputTaken = false;
                }
                else if (this.previousMousePosition.x > 0.75f)
                {
                    num12++;
                }
                else if (this.previousMousePosition.x < 0.25f)
                {
                    num12--;
                }
                // Picks the velocity whose coast ends exactly on the target. For example,
                // listPosition 0.3 with target 1 gives ≈0.074, and 0.3 - 0.074/ln 0.9 ≈ 1.
                this.velocity = (this.listPosition - (float)num12) * WorldSelectMenu.frictionLog;
            }
            // Exact integral of the exponential decay over num8 ticks, so distance does not depend
            // on frame rate.
            this.listPosition += this.velocity * (Mathf.Pow(2.7182817f, WorldSelectMenu.frictionLog * num8) / WorldSelectMenu.frictionLog - 1f / WorldSelectMenu.frictionLog);
            this.velocity *= Mathf.Pow(2.7182817f, WorldSelectMenu.frictionLog * num8);
            if (this.velocity == 0f)
            {
                this.listPosition *= WorldSelectMenu.GetFrictionForDt(0.9f);
            }
        }
        if (this.switchWorldUnlock != 0 && num.IsAbout(1f, 0.001f))
        {
            // Coasts exactly switchWorldUnlock worlds, using the same rest-distance relation as
            // above.
            this.velocity = -((float)this.switchWorldUnlock * WorldSelectMenu.frictionLog);
            this.listPosition += this.velocity * (Mathf.Pow(2.7182817f, WorldSelectMenu.frictionLog * num8) / WorldSelectMenu.frictionLog - 1f / WorldSelectMenu.frictionLog);
            this.velocity *= Mathf.Pow(2.7182817f, WorldSelectMenu.frictionLog * num8);
            this.switchWorldUnlock = 0;
        }
        // Once the offset rounds past ±0.5, the selection moves and the offset is rebased so the
        // visual position is unchanged. At either end the clamp leaves num13 at 0, so the velocity
        // is halved instead.
        int num13 = Utils.RoundToInt(this.listPosition);
        if (num13 != 0)
        {
            int num14 = Mathf.Clamp(this.currentSelectedWorld + num13, 0, World.worlds.Length - 1);
            num13 = num14 - this.currentSelectedWorld;
            this.currentSelectedWorld += num13;
            if (num13 != 0)
            {
                this.listPosition -= (float)num13;
                this.listPositionWhenTouchingStarted -= (float)num13;
            }
            else
            {
                this.velocity *= 0.5f;
            }
            this.listPosition = Mathf.Clamp(this.listPosition, -0.5f, 0.5f);
        }
        // Past the first or last world, both offset and velocity are pulled back like a rubber
        // band.
        bool flag6 = false;
        if (this.currentSelectedWorld <= 0 && this.listPosition < 0f)
        {
            flag6 = true;
        }
        if (this.currentSelectedWorld >= World.worlds.Length - 1 && this.listPosition > 0f)
        {
            flag6 = true;
        }
        if (flag6)
        {
            this.listPosition *= WorldSelectMenu.GetFrictionForDt(0.9f);
            this.velocity *= WorldSelectMenu.GetFrictionForDt(0.9f);
        }
        if (num13 != 0 || num > 0f)
        {
            this.worldCounterText.SetActualText(string.Format("{0} / {1}", this.currentSelectedWorld + 1, World.worlds.Length));
        }
        if (num13 != 0)
        {
            if (this.playButton != null)
            {
                this.playButton.flashInvertColours = false;
            }
        }
        if (TVOSInputModule.current != null)
        {
            Vector3 b2 = TVOSInputModule.current.uiMovementOffset;
            b2.z = 1f;
            if (TVOSInputModule.current.IsButtonPushPressed)
            {
                b2.z = 0.5f;
            }
            // Follows the tvOS tilt with 0.5 smoothing per 60 Hz frame. z is 1 normally and 0.5
            // while pressed; it later scales the pull toward the camera.
            this.infoContainerUIOffset = Vector3.Lerp(b2, this.infoContainerUIOffset, Mathf.Pow(0.5f, Game.unscaledDeltaTime * 60f));
        }
        else
        {
            this.infoContainerUIOffset *= Mathf.Pow(0.85f, Game.unscaledDeltaTime * 60f);
        }
        if (num2 > 0f)
        {
            // Worlds drop in from 10 units above as the menu enters.
            Vector3 a = Vector3.up * Game.GetDistanceForTimeHalf(1f - num2) * 10f;
            this.DrawWorld(this.currentSelectedWorld, Vector3.right * this.listPosition * this.distanceBetweenWorlds + a);
            if (!this.listPosition.IsAbout(0f, 0.001f))
            {
                // Draws the neighbour on the side being revealed. A positive offset shows the
                // previous world, a negative one the next.
                int num15 = (this.listPosition <= 0f) ? 1 : -1;
                this.DrawWorld(this.currentSelectedWorld - num15, Vector3.right * (this.listPosition + (float)num15) * this.distanceBetweenWorlds + a);
            }
            World clampedElementOrDefault = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld);
            this.worldTitleText.translationKey = clampedElementOrDefault.title;
            if (clampedElementOrDefault.IsUnlocked())
            {
                this.worldInfoText.translationKey = clampedElementOrDefault.info;
                this.playButton.interactable = true;
                this.playButton.icon = GlobalReferences.Instance.UIButtonPlayIcon;
                if (!clampedElementOrDefault.HasBeenSeen)
                {
                    this.playButton.flashInvertColours = true;
                    clampedElementOrDefault.HasBeenSeen = true;
                }
            }
            else
            {
                this.worldInfoText.translationKey = clampedElementOrDefault.unlockRequirement;
                this.worldInfoText.numberToInsert = clampedElementOrDefault.unlockRequirementInsertNumber;
                // Distance still needed to unlock this world.
                this.worldToGoText.numberToInsert = clampedElementOrDefault.unlockRequirementInsertNumber - (int)Inventory.Instance.TotalDistanceReached;
                this.playButton.interactable = false;
                this.playButton.icon = GlobalReferences.Instance.UIButtonLockedIcon;
                this.playButton.flashInvertColours = false;
            }
            this.worldInfoText.gameObject.SetActive(this.worldInfoText.translationKey.Key.IsNotNullOrEmpty());
            this.worldToGoText.gameObject.SetActive(!clampedElementOrDefault.IsUnlocked());
        }
        else if (this.playButton != null)
        {
            this.playButton.flashInvertColours = false;
        }
        if (flag)
        {
            bool active2 = this.currentSelectedWorld > 0;
            bool active3 = this.currentSelectedWorld < World.worlds.Length - 1;
            bool arrowHasNew = false;
            bool arrowHasNew2 = false;
            for (int l = this.currentSelectedWorld + 1; l < World.worlds.Length; l++)
            {
                if (World.worlds.GetElementOrDefault(l) != null && World.worlds[l].ShouldShowNewIndicator)
                {
                    arrowHasNew = true;
                }
            }
            for (int m = this.currentSelectedWorld - 1; m >= 0; m--)
            {
                if (World.worlds.GetElementOrDefault(m) != null && World.worlds[m].ShouldShowNewIndicator)
                {
                    arrowHasNew2 = true;
                }
            }
            this.leftSetArrowState.UpdateAndDrawArrow(this.leftArrowPos.position, flag3 && !this.inputTaken && mousePosition.x < 0.25f, true, active2, CharacterTurnTable.Instance.setArrowScale, false, arrowHasNew2);
            this.rightSetArrowState.UpdateAndDrawArrow(this.rightArrowPos.position, flag3 && !this.inputTaken && mousePosition.x > 0.75f, false, active3, CharacterTurnTable.Instance.setArrowScale, false, arrowHasNew);
            if (this.quickMatchButton != null)
            {
                this.quickMatchButton.gameObject.SetActive(SteppyChallenges.IsSupported);
            }
        }
        // The info panel moves twice as fast as the list. An offset of 0.5 slides it a full screen
        // width.
        this.worldInfoContainer.anchorMin = new Vector2(0f - this.listPosition * 2f, 0f);
        this.worldInfoContainer.anchorMax = new Vector2(1f - this.listPosition * 2f, 0f);
        if (this.bottomInfo != null)
        {
            this.bottomInfo.offsetMin = this.infoContainerUIOffset * 0.1f + new Vector3(3f, -2.5f, 0f);
            this.bottomInfo.offsetMax = this.infoContainerUIOffset * 0.1f + new Vector3(-3f, 5.5f, 0f);
            this.bottomInfo.SetLocalZPosition(0f);
            this.bottomInfo.position = Vector3.LerpUnclamped(this.bottomInfo.position, this.desiredCameraPosition, this.infoContainerUIOffset.z * 0.1f);
            Vector3 forward = this.infoContainerUIOffset;
            forward.z = 5f;
            Quaternion localRotation = Quaternion.LookRotation(forward);
            this.bottomInfo.localRotation = localRotation;
        }
    }

    /// <summary>
    /// Does nothing for indices outside the world list or worlds without a minimap mesh.
    /// </summary>
    public void DrawWorld(int worldIndex, Vector3 offset)
    {
        World elementOrDefault = World.worlds.GetElementOrDefault(worldIndex);
        if (elementOrDefault != null)
        {
            if (elementOrDefault.minimapMesh != null)
            {
                SceneRender.DrawMesh(elementOrDefault.minimapMesh, elementOrDefault.minimapMeshOffset + this.origin + offset, Quaternion.identity, GlobalReferences.Instance.characterMaterial, (int)Layers.Default);
            }
        }
    }

    /// <summary>
    /// Saves the choice and reloads the scene. UpdateMenu switches to gameplay only after every
    /// chunk has loaded. Locked worlds are ignored.
    /// </summary>
    public void AcceptWorld()
    {
        World clampedElementOrDefault = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld);
        if (clampedElementOrDefault != null)
        {
            if (clampedElementOrDefault.IsUnlocked())
            {
                Game instance = Game.Instance;
                Inventory.Instance.SelectedWorldType.Value = this.currentSelectedWorld;
                clampedElementOrDefault.HasBeenSeen = true;
                instance.ReloadScene();
                this.enterGameWhenWorldIsLoaded = true;
                Inventory.Instance.CheckpointsInCurrentWorld.Value = 0;
            }
        }
    }

    public void StartQuickMatch()
    {
        SteppyChallenges.StartQuickMatch(World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld));
    }

    /// <summary>
    /// Targets the current rest position plus the direction, so repeated presses during a coast add
    /// up instead of restarting from the current world.
    /// </summary>
    public void ScrollInDirection(int direction)
    {
        float num = this.listPosition - this.velocity * (1f / WorldSelectMenu.frictionLog);
        int num2 = Mathf.RoundToInt(num) + direction;
        this.lastMoveWasFromDrag = false;
        this.velocity = (this.listPosition - (float)num2) * WorldSelectMenu.frictionLog;
    }

    public Vector3 cameraPositionOffset;

    public Vector3 cameraLookatOffset;

    public bool enterGameWhenWorldIsLoaded;

    public WorldType switchToWorld = WorldType.AllWorlds;

    public CharacterTurnTable.ArrowState leftSetArrowState = new CharacterTurnTable.ArrowState();

    public CharacterTurnTable.ArrowState rightSetArrowState = new CharacterTurnTable.ArrowState();

    public GameObject challengesPrepareCanvas;

    public GameObject uiCanvas;

    public RectTransform topOffset;

    public RectTransform bottomOffset;

    public RectTransform worldInfoContainer;

    public RectTransform bottomInfo;

    public FontRenderer worldTitleText;

    public FontRenderer worldCounterText;

    public RectTransform infoContainer;

    public RectTransform buttonsContainer;

    public MeshButton playButton;

    public FontRenderer worldInfoText;

    public FontRenderer worldToGoText;

    public Transform leftArrowPos;

    public Transform rightArrowPos;

    public MeshButton quickMatchButton;

    private Vector3 infoContainerUIOffset;

    private float[] velocities = new float[4];

    private bool hideMenuButtons = true;

    public float m_distanceBetweenWorlds;

    private bool inputWasOn;

    private bool inputTaken;

    private Vector3 startTouchPos;

    private float listPositionWhenTouchingStarted;

    private float listPosition;

    private bool lastMoveWasFromDrag;

    private float totalMouseMoveDistance;

    private Vector3 previousMousePosition;

    public float minVelocityThreshold = 0.2f;

    private int switchWorldUnlock;

    /// <summary>
    /// Euler's number in single precision.
    /// </summary>
    public const float e = 2.7182817f;

    /// <summary>
    /// ln(0.9) ≈ -0.105. It is negative, so e^(frictionLog·t) decays.
    /// </summary>
    private static float frictionLog = Mathf.Log(0.9f);
}
