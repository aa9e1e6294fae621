/*
 * Drives a sideways-scrolling carousel of worlds in the world-select menu. UpdateMenu runs each
 * frame. It fades the canvases and anchors in and out, turns pointer input into a fractional
 * listPosition around currentSelectedWorld, and lets exponential friction settle that offset onto
 * a whole world. It then draws the selected world's minimap mesh and the neighbour being revealed.
 * listPosition, velocity and currentSelectedWorld are the shared state: lightingState and the info
 * texts read them, while ScrollInDirection and the switchToWorld request set a velocity that
 * coasts to a target. AcceptWorld reloads the scene and sets a flag that later UpdateMenu calls
 * act on once all chunks are loaded.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class WorldSelectMenu : MonoBehaviour
{
    /// <summary>
    /// Anchor for the camera targets and the drawn worlds: this transform's position, which
    /// UpdateMenu sets every frame, plus the start character offset.
    /// </summary>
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
    /// Spacing widens on landscape screens: at an aspect ratio of 1.78 a stored spacing of 10
    /// becomes 17.8, while portrait and square screens use the stored value unchanged.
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

    /// <summary>
    /// Blends the first weather's midday lighting of the two worlds the carousel sits between,
    /// using listPosition as the blend factor. For a negative offset the pair shifts back one
    /// world, so at -0.25 it blends from the previous world to the current one with t = 0.75.
    /// </summary>
    public LightingState lightingState
    {
        get
        {
            World fromWorld = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld);
            World toWorld = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld + 1);
            float t = this.listPosition;
            if (t < 0f)
            {
                toWorld = fromWorld;
                fromWorld = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld - 1);
                t += 1f;
            }
            LightingState fromSettings = fromWorld.weathers[0].midday.settings;
            LightingState toSettings = toWorld.weathers[0].midday.settings;
            // Locked worlds (other than the current challenge world) are shown at half colour, and
            // alpha is restored to 1 after the multiply.
            if (!fromWorld.IsUnlockedOrIsCurrentChallengeWorld())
            {
                fromSettings.globalColoring *= 0.5f;
                fromSettings.globalColoring.a = 1f;
            }
            if (!toWorld.IsUnlockedOrIsCurrentChallengeWorld())
            {
                toSettings.globalColoring *= 0.5f;
                toSettings.globalColoring.a = 1f;
            }
            // Fog is made fully transparent and night light is switched off, so this blend always
            // shows a daytime look.
            Color fromFogColor = fromSettings.fogColor;
            fromFogColor.a = 0f;
            fromSettings.fogColor = fromFogColor;
            Color toFogColor = toSettings.fogColor;
            toFogColor.a = 0f;
            toSettings.fogColor = toFogColor;
            fromSettings.nightLightAmount = 0f;
            toSettings.nightLightAmount = 0f;
            LightingState result = LightingState.Lerp(fromSettings, toSettings, t);
            // The effect is not blended; it flips to the target world's effect once t reaches 0.5.
            result.effect = ((t < 0.5f) ? fromSettings.effect : toSettings.effect);
            return result;
        }
    }

    /// <summary>
    /// Change of listPosition per 1/120 s tick; friction decays it toward zero.
    /// </summary>
    public float velocity { get; private set; }

    public int currentSelectedWorld { get; set; }

    /// <summary>
    /// Turns a factor tuned for 60 frames per second into this frame's multiplier: 0.9 stays 0.9 at
    /// 60 fps and becomes 0.81 at 30 fps.
    /// </summary>
    private static float GetFrictionForDt(float friction)
    {
        return Mathf.Pow(friction, Time.deltaTime * 60f);
    }

    public void Start()
    {
    }

    /// <summary>
    /// Must run once per frame, in this order: input capture, then dragging or coasting, then any
    /// pending switch request, then rebasing listPosition onto currentSelectedWorld. Drawing and
    /// the UI come last because they read the rebased values.
    /// </summary>
    public void UpdateMenu()
    {
        // Both amounts map the 0.5..1 range of the menu transition onto 0..1, so nothing shows
        // during the first half of the transition. The second also counts the challenge-prepare
        // menu, so the worlds stay drawn while either menu is in.
        float menuAmount = Mathf.InverseLerp(0.5f, 1f, Game.Instance.worldSelectMenuAmount);
        float menuOrPrepareAmount = Mathf.InverseLerp(0.5f, 1f, Game.Instance.worldSelectMenuAmount + Game.Instance.challengePrepareMenuAmount);
        float buttonsAmount = menuAmount;
        // Set by AcceptWorld: the buttons stay hidden until every level chunk is loaded, and then
        // gameplay starts and the flag clears.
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
            // Buttons fade from full to gone over the first 0.25 s after a level load; for
            // example, 0.1 s after the load they are at 0.6.
            buttonsAmount = Mathf.Min(buttonsAmount, Mathf.InverseLerp(0.25f, 0f, Game.unscaledTime - Game.Instance.unscaledTimeOfLevelLoad));
            if (Game.Instance.IsInWorldSelect)
            {
                // Back in world select, the selection resyncs to the saved world unless a
                // challenge world is set.
                if (SteppyChallenges.currentChallengeInfo.world == null)
                {
                    this.currentSelectedWorld = Inventory.Instance.SelectedWorldType.Value;
                }
                this.hideMenuButtons = false;
                // A pending switchToWorld request becomes a world count relative to the saved
                // selection, taken from the first unlocked, unseen world of that type. The request
                // is cleared whether or not such a world is found.
                if (this.switchToWorld != WorldType.AllWorlds)
                {
                    for (int i = 0; i < World.worlds.Length; i++)
                    {
                        World world = World.worlds[i];
                        if (!world.HasBeenSeen && world.IsUnlocked() && world.worldType == this.switchToWorld)
                        {
                            this.switchWorldUnlock = i - Inventory.Instance.SelectedWorldType.Value;
                            break;
                        }
                    }
                }
                this.switchToWorld = WorldType.AllWorlds;
            }
        }
        bool uiCanvasActive = menuAmount > 0f;
        // Outside world select, the canvas stays off until the selection menus are at least three
        // quarters in.
        if (!Game.Instance.IsInWorldSelect && Game.Instance.anySelectionMenuInAmount < 0.75f)
        {
            uiCanvasActive = false;
        }
        this.uiCanvas.SetActive(uiCanvasActive);
        if (this.challengesPrepareCanvas != null)
        {
            float prepareAmount = Mathf.InverseLerp(0.5f, 1f, Game.Instance.challengePrepareMenuAmount);
            bool active = prepareAmount > 0f && SteppyChallenges.currentChallengeInfo.IsValidChallenge && !SteppyChallenges.currentChallengeInfo.hasPerformedInChallenge;
            if (!Game.Instance.IsInChallengePrepare && Game.Instance.anySelectionMenuInAmount < 0.75f)
            {
                active = false;
            }
            this.challengesPrepareCanvas.SetActive(active);
        }
        // Keeps the carousel at a fixed depth: after a death it sits 2 units beyond the main menu
        // camera's look-at z, and otherwise at the spawn offset.
        if (Game.Instance.HasPlayerDied)
        {
            base.transform.position = Vector3.forward * (Game.Instance.mainMenuCameraLookat.z + 2f);
        }
        else
        {
            base.transform.position = Vector3.forward * Game.Instance.characterSpawnOffsetInChunk;
        }
        // The bottom buttons slide in from below and the top bar from above as their amounts rise;
        // the bottom container is disabled while its amount is zero.
        this.bottomOffset.gameObject.SetActive(buttonsAmount > 0f);
        this.bottomOffset.anchorMin = new Vector2(0f, Game.GetDistanceForTimeHalfInverted(buttonsAmount) - 1f);
        this.bottomOffset.anchorMax = new Vector2(1f, Game.GetDistanceForTimeHalfInverted(buttonsAmount));
        this.topOffset.anchorMin = new Vector2(0f, 1f - Game.GetDistanceForTimeHalfInverted(menuAmount));
        this.topOffset.anchorMax = new Vector2(1f, 2f - Game.GetDistanceForTimeHalfInverted(menuAmount));
        bool menuFullyIn = menuAmount == 1f;
        Vector3 mousePosition = Input.mousePosition;
        // The pointer is normalised to viewport coordinates in 0..1, so the 0.25 and 0.75 tap
        // zones and the drag threshold work at any resolution.
        mousePosition.x = Mathf.Clamp(mousePosition.x, 0f, Screen.width - 1) / Screen.width;
        mousePosition.y = Mathf.Clamp(mousePosition.y, 0f, Screen.height - 1) / Screen.height;
        Vector3 touchPos = Vector3.zero;
        bool inputOn = false;
        // Input only counts while it is held in world select with the menu fully in, so
        // transitions never move the list.
        if (Game.Instance.IsInputHeld)
        {
            if (Game.Instance.IsInWorldSelect)
            {
                if (menuFullyIn)
                {
                    inputOn = true;
                }
            }
        }
        Vector3 rowDirection = Vector3.left;
        Vector3 depthAxis = Vector3.forward;
        float rowZ = this.origin.z;
        if (inputOn)
        {
            // Three rays down the screen column under the pointer span a plane through the camera.
            // Where a horizontal ray along the row (one unit up, at the row's z) crosses that
            // plane gives the world x under the pointer, expressed in world-spacing units.
            Ray bottomRay = Camera.main.ViewportPointToRay(new Vector3(mousePosition.x, 0f, 0f));
            Ray middleRay = Camera.main.ViewportPointToRay(new Vector3(mousePosition.x, 0.5f, 0f));
            Ray topRay = Camera.main.ViewportPointToRay(new Vector3(mousePosition.x, 1f, 0f));
            Vector3 planeNormal = Vector3.Cross((bottomRay.GetPoint(1f) - topRay.GetPoint(1f)).normalized, middleRay.direction).normalized;
            Plane columnPlane = new Plane
            {
                normal = planeNormal
            };
            columnPlane.SetNormalAndPosition(planeNormal, middleRay.origin);
            // The row ray starts 20 units to the right and points left, so any crossing to the
            // left of that start is found.
            Ray rowRay = new Ray(rowDirection * -20f + Vector3.up + depthAxis * rowZ, rowDirection);
            float rowHitDistance = 0f;
            if (columnPlane.Raycast(rowRay, out rowHitDistance))
            {
                Vector3 point = rowRay.GetPoint(rowHitDistance);
                point.y = 0f;
                touchPos.x = Vector3.Dot(point, rowDirection) / this.distanceBetweenWorlds;
            }
            // This plane lies at depth rowZ; the pointer ray's hit on it gives the height under
            // the pointer.
            Plane rowPlane = new Plane(depthAxis, -rowZ);
            Ray fingerRay = Camera.main.ViewportPointToRay(new Vector3(mousePosition.x, mousePosition.y, 0f));
            float fingerHitDistance = 0f;
            if (rowPlane.Raycast(fingerRay, out fingerHitDistance))
            {
                touchPos.y = fingerRay.GetPoint(fingerHitDistance).y;
            }
        }
        // No new press can start while a switch request is pending, so the scripted scroll is not
        // interrupted.
        bool pressStarted = inputOn && !this.inputWasOn && this.switchWorldUnlock == 0;
        bool released = !inputOn && this.inputWasOn;
        this.inputWasOn = inputOn;
        if (pressStarted)
        {
            this.startTouchPos = touchPos;
            this.totalMouseMoveDistance = 0f;
            this.previousMousePosition = mousePosition;
        }
        if (inputOn)
        {
            this.totalMouseMoveDistance += (mousePosition - this.previousMousePosition).magnitude;
            this.previousMousePosition = mousePosition;
            if (!this.inputTaken)
            {
                // A press becomes a drag once the pointer has moved more than 1/32 of the viewport
                // in total. It also becomes one at once if it lands on a list still coasting from
                // an earlier drag with more than 0.0125 left to travel. Taking the drag clears
                // velocity and its history and anchors the list where it is.
                if (this.totalMouseMoveDistance > 0.03125f || (pressStarted && this.lastMoveWasFromDrag && (Math.Abs(this.velocity * (1f / WorldSelectMenu.frictionLog)) > 0.0125f)))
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
        // Converts frame time into 1/120 s ticks, the unit velocity is measured in: at 60 fps one
        // frame is 2 ticks.
        float ticks = Time.deltaTime * 120f;
        if (inputOn && this.inputTaken)
        {
            float previousListPosition = this.listPosition;
            // Moves 30% of the way each frame toward the anchor plus the finger's travel, which
            // smooths out jitter.
            this.listPosition = Mathf.Lerp(this.listPosition, this.listPositionWhenTouchingStarted + (this.startTouchPos.x - touchPos.x), 0.3f);
            this.velocity = (this.listPosition - previousListPosition) / ticks;
            // The frame's velocity goes into slot 0 while older slots shift up. Velocity then
            // becomes the mean of the four most recent frames, so a release uses a smoothed flick
            // speed.
            this.velocities[0] = this.velocity;
            for (int k = this.velocities.Length - 1; k >= 1; k--)
            {
                this.velocity += this.velocities[k];
                this.velocities[k] = this.velocities[k - 1];
            }
            this.velocity /= this.velocities.Length;
        }
        else
        {
            if (released)
            {
                // Coasting from velocity v with a per-tick factor of 0.9 travels -v / frictionLog
                // in total, so this is where the list would stop on its own; it is then rounded to
                // the nearest world.
                float restPosition = this.listPosition - this.velocity * (1f / WorldSelectMenu.frictionLog);
                int restIndex = Mathf.RoundToInt(restPosition);
                // A flick that would settle back on the same world still moves one world if it is
                // fast enough. The threshold shrinks on wide screens, for example 0.2 / 1.78 ≈
                // 0.11 at 16:9.
                if (this.inputTaken && restIndex == 0 && Mathf.Abs(this.velocity) > this.minVelocityThreshold / Mathf.Max(1f, Game.aspectRatio))
                {
                    restIndex = (int)Mathf.Sign(this.velocity);
                }
                this.lastMoveWasFromDrag = this.inputTaken;
                // A release without a drag is a tap: tapping the right or left quarter of the
                // screen steps one world that way.
                if (this.inputTaken)
                {
                    this.inputTaken = false;
                }
                else if (this.previousMousePosition.x > 0.75f)
                {
                    restIndex++;
                }
                else if (this.previousMousePosition.x < 0.25f)
                {
                    restIndex--;
                }
                // Picks the velocity whose coasting ends exactly on restIndex. For example,
                // listPosition 0.3 and restIndex 1 give (0.3 - 1) * ln 0.9 ≈ 0.074, which coasts a
                // total of 0.7 to land on 1.
                this.velocity = (this.listPosition - restIndex) * WorldSelectMenu.frictionLog;
            }
            // Exact integral of the exponential decay over those ticks, so distance does not depend
            // on frame rate.
            this.listPosition += this.velocity * (Mathf.Pow(WorldSelectMenu.e, WorldSelectMenu.frictionLog * ticks) / WorldSelectMenu.frictionLog - 1f / WorldSelectMenu.frictionLog);
            this.velocity *= Mathf.Pow(WorldSelectMenu.e, WorldSelectMenu.frictionLog * ticks);
            // Once velocity reaches exactly zero, any leftover offset is eased back toward the
            // selected world by 0.9 per 60 Hz frame.
            if (this.velocity == 0f)
            {
                this.listPosition *= WorldSelectMenu.GetFrictionForDt(0.9f);
            }
        }
        // The pending switch is applied once the menu is fully in. Velocity -(n * frictionLog)
        // coasts n worlds; for n = 2 it is about 0.21 with a total travel of +2. The first step of
        // that coast is taken here, and then the request is cleared.
        if (this.switchWorldUnlock != 0 && menuAmount.IsAbout(1f, 0.001f))
        {
            this.velocity = -(this.switchWorldUnlock * WorldSelectMenu.frictionLog);
            this.listPosition += this.velocity * (Mathf.Pow(WorldSelectMenu.e, WorldSelectMenu.frictionLog * ticks) / WorldSelectMenu.frictionLog - 1f / WorldSelectMenu.frictionLog);
            this.velocity *= Mathf.Pow(WorldSelectMenu.e, WorldSelectMenu.frictionLog * ticks);
            this.switchWorldUnlock = 0;
        }
        // Once the offset rounds past ±0.5, the selection moves and the offset is rebased so the
        // visual position is unchanged. At either end the clamp leaves selectionShift at 0, so the velocity
        // is halved instead.
        int selectionShift = Utils.RoundToInt(this.listPosition);
        if (selectionShift != 0)
        {
            int newSelectedWorld = Mathf.Clamp(this.currentSelectedWorld + selectionShift, 0, World.worlds.Length - 1);
            selectionShift = newSelectedWorld - this.currentSelectedWorld;
            this.currentSelectedWorld += selectionShift;
            if (selectionShift != 0)
            {
                this.listPosition -= selectionShift;
                this.listPositionWhenTouchingStarted -= selectionShift;
            }
            else
            {
                this.velocity *= 0.5f;
            }
            // Keeps the offset within half a world of the selection, including at the ends where
            // no rebasing took place.
            this.listPosition = Mathf.Clamp(this.listPosition, -0.5f, 0.5f);
        }
        // Past the first or last world, the offset and the velocity both shrink by 0.9 per 60 Hz
        // frame, pulling the list back like a rubber band.
        bool pastEnd = false;
        if (this.currentSelectedWorld <= 0 && this.listPosition < 0f)
        {
            pastEnd = true;
        }
        if (this.currentSelectedWorld >= World.worlds.Length - 1 && this.listPosition > 0f)
        {
            pastEnd = true;
        }
        if (pastEnd)
        {
            this.listPosition *= WorldSelectMenu.GetFrictionForDt(0.9f);
            this.velocity *= WorldSelectMenu.GetFrictionForDt(0.9f);
        }
        if (selectionShift != 0 || menuAmount > 0f)
        {
            // The counter is 1-based: the third of eight worlds reads 3 / 8.
            this.worldCounterText.SetActualText(string.Format("{0} / {1}", this.currentSelectedWorld + 1, World.worlds.Length));
        }
        // Moving to another world stops the play button's flash; the code below sets it again if
        // the new world is unlocked and unseen.
        if (selectionShift != 0)
        {
            if (this.playButton != null)
            {
                this.playButton.flashInvertColours = false;
            }
        }
        // On tvOS the info panel follows the input module's movement offset, keeping half of the
        // old value per 60 Hz frame; z is 1 normally and 0.5 while the push button is held.
        // Elsewhere the offset decays toward zero by 0.85 per frame.
        if (TVOSInputModule.current != null)
        {
            Vector3 uiOffset = TVOSInputModule.current.uiMovementOffset;
            uiOffset.z = 1f;
            if (TVOSInputModule.current.IsButtonPushPressed)
            {
                uiOffset.z = 0.5f;
            }
            this.infoContainerUIOffset = Vector3.Lerp(uiOffset, this.infoContainerUIOffset, Mathf.Pow(0.5f, Game.unscaledDeltaTime * 60f));
        }
        else
        {
            this.infoContainerUIOffset *= Mathf.Pow(0.85f, Game.unscaledDeltaTime * 60f);
        }
        if (menuOrPrepareAmount > 0f)
        {
            // Vertical offset driven by how far the menu is out, scaled by 10. Both drawn worlds
            // get the same offset, so they move together.
            Vector3 dropOffset = Vector3.up * Game.GetDistanceForTimeHalf(1f - menuOrPrepareAmount) * 10f;
            this.DrawWorld(this.currentSelectedWorld, Vector3.right * this.listPosition * this.distanceBetweenWorlds + dropOffset);
            if (!this.listPosition.IsAbout(0f, 0.001f))
            {
                // Draws the neighbour on the side being revealed. A positive offset shows the
                // next world, a negative one the previous.
                int neighbourSide = (this.listPosition <= 0f) ? 1 : -1;
                this.DrawWorld(this.currentSelectedWorld - neighbourSide, Vector3.right * (this.listPosition + neighbourSide) * this.distanceBetweenWorlds + dropOffset);
            }
            World shownWorld = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld);
            this.worldTitleText.translationKey = shownWorld.title;
            // Unlocked worlds show their info and an active play button. The first time a world is
            // shown it flashes the play button and is marked seen, so the flash happens only once.
            if (shownWorld.IsUnlocked())
            {
                this.worldInfoText.translationKey = shownWorld.info;
                this.playButton.interactable = true;
                this.playButton.icon = GlobalReferences.Instance.UIButtonPlayIcon;
                if (!shownWorld.HasBeenSeen)
                {
                    this.playButton.flashInvertColours = true;
                    shownWorld.HasBeenSeen = true;
                }
            }
            else
            {
                // Locked worlds show the unlock requirement and the distance still needed; a
                // requirement of 500 with 320 reached shows 180.
                this.worldInfoText.translationKey = shownWorld.unlockRequirement;
                this.worldInfoText.numberToInsert = shownWorld.unlockRequirementInsertNumber;
                this.worldToGoText.numberToInsert = shownWorld.unlockRequirementInsertNumber - (int)Inventory.Instance.TotalDistanceReached;
                this.playButton.interactable = false;
                this.playButton.icon = GlobalReferences.Instance.UIButtonLockedIcon;
                this.playButton.flashInvertColours = false;
            }
            // The info line is hidden when its key is empty, and the distance-to-go line is shown
            // only for locked worlds.
            this.worldInfoText.gameObject.SetActive(this.worldInfoText.translationKey.Key.IsNotNullOrEmpty());
            this.worldToGoText.gameObject.SetActive(!shownWorld.IsUnlocked());
        }
        else if (this.playButton != null)
        {
            this.playButton.flashInvertColours = false;
        }
        if (uiCanvasActive)
        {
            // An arrow is enabled only when a world exists on its side. It shows a new marker if
            // any world beyond the selection on that side asks for one.
            bool leftActive = this.currentSelectedWorld > 0;
            bool rightActive = this.currentSelectedWorld < World.worlds.Length - 1;
            bool rightHasNew = false;
            bool leftHasNew = false;
            for (int l = this.currentSelectedWorld + 1; l < World.worlds.Length; l++)
            {
                if (World.worlds.GetElementOrDefault(l) != null && World.worlds[l].ShouldShowNewIndicator)
                {
                    rightHasNew = true;
                }
            }
            for (int m = this.currentSelectedWorld - 1; m >= 0; m--)
            {
                if (World.worlds.GetElementOrDefault(m) != null && World.worlds[m].ShouldShowNewIndicator)
                {
                    leftHasNew = true;
                }
            }
            // An arrow is highlighted while a press in its outer quarter of the screen has not
            // become a drag, matching the tap zones used on release.
            this.leftSetArrowState.UpdateAndDrawArrow(this.leftArrowPos.position, inputOn && !this.inputTaken && mousePosition.x < 0.25f, true, leftActive, CharacterTurnTable.Instance.setArrowScale, false, leftHasNew);
            this.rightSetArrowState.UpdateAndDrawArrow(this.rightArrowPos.position, inputOn && !this.inputTaken && mousePosition.x > 0.75f, false, rightActive, CharacterTurnTable.Instance.setArrowScale, false, rightHasNew);
            if (this.quickMatchButton != null)
            {
                this.quickMatchButton.gameObject.SetActive(SteppyChallenges.IsSupported);
            }
        }
        // The info panel slides with the list at twice its offset, so half a world of scroll moves
        // it a full width.
        this.worldInfoContainer.anchorMin = new Vector2(0f - this.listPosition * 2f, 0f);
        this.worldInfoContainer.anchorMax = new Vector2(1f - this.listPosition * 2f, 0f);
        if (this.bottomInfo != null)
        {
            // The bottom panel is shifted and tilted by the tvOS movement offset and pulled toward
            // the camera position by a tenth of that offset's z.
            this.bottomInfo.offsetMin = this.infoContainerUIOffset * 0.1f + new Vector3(3f, -2.5f, 0f);
            this.bottomInfo.offsetMax = this.infoContainerUIOffset * 0.1f + new Vector3(-3f, 5.5f, 0f);
            this.bottomInfo.SetLocalZPosition(0f);
            this.bottomInfo.position = Vector3.LerpUnclamped(this.bottomInfo.position, this.desiredCameraPosition, this.infoContainerUIOffset.z * 0.1f);
            Vector3 forward = this.infoContainerUIOffset;
            forward.z = 5f;
            this.bottomInfo.localRotation = Quaternion.LookRotation(forward);
        }
    }

    /// <summary>
    /// Draws one world's minimap mesh at the origin plus the mesh's own offset plus the given
    /// offset. It draws nothing if no world is found at the index or the world has no mesh.
    /// </summary>
    public void DrawWorld(int worldIndex, Vector3 offset)
    {
        World world = World.worlds.GetElementOrDefault(worldIndex);
        if (world != null)
        {
            if (world.minimapMesh != null)
            {
                SceneRender.DrawMesh(world.minimapMesh, world.minimapMeshOffset + this.origin + offset, Quaternion.identity, GlobalReferences.Instance.characterMaterial, (int)Layers.Default);
            }
        }
    }

    /// <summary>
    /// Only an unlocked world is accepted: the choice is saved, the scene reloads and the
    /// checkpoint count resets. enterGameWhenWorldIsLoaded then lets UpdateMenu start gameplay once
    /// loading finishes.
    /// </summary>
    public void AcceptWorld()
    {
        World world = World.worlds.GetClampedElementOrDefault(this.currentSelectedWorld);
        if (world != null)
        {
            if (world.IsUnlocked())
            {
                Game game = Game.Instance;
                Inventory.Instance.SelectedWorldType.Value = this.currentSelectedWorld;
                world.HasBeenSeen = true;
                game.ReloadScene();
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
    /// Steps from where the list would settle rather than from the current world, so repeated calls
    /// during a coast add up: a coast heading to 1 plus direction 1 goes to 2. Clearing
    /// lastMoveWasFromDrag keeps a new press from catching this scroll as if it were a drag.
    /// </summary>
    public void ScrollInDirection(int direction)
    {
        float restPosition = this.listPosition - this.velocity * (1f / WorldSelectMenu.frictionLog);
        int restIndex = Mathf.RoundToInt(restPosition) + direction;
        this.lastMoveWasFromDrag = false;
        this.velocity = (this.listPosition - restIndex) * WorldSelectMenu.frictionLog;
    }

    public Vector3 cameraPositionOffset;

    public Vector3 cameraLookatOffset;

    /// <summary>
    /// Set by AcceptWorld and cleared by UpdateMenu once all the scene's chunks are loaded.
    /// </summary>
    public bool enterGameWhenWorldIsLoaded;

    /// <summary>
    /// A world type to jump to the next time world select is shown; AllWorlds means no request is
    /// pending.
    /// </summary>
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

    /// <summary>
    /// Smoothed tvOS movement offset: x and y tilt the info panel, and z sets how far it is pulled
    /// toward the camera.
    /// </summary>
    private Vector3 infoContainerUIOffset;

    /// <summary>
    /// The last four per-tick velocities of a drag, averaged into velocity.
    /// </summary>
    private float[] velocities = new float[4];

    /// <summary>
    /// Starts true, so the first world-select frame resyncs the selection from the inventory.
    /// </summary>
    private bool hideMenuButtons = true;

    public float m_distanceBetweenWorlds;

    private bool inputWasOn;

    private bool inputTaken;

    private Vector3 startTouchPos;

    /// <summary>
    /// listPosition at the moment a drag was taken. It is rebased along with listPosition when the
    /// selection shifts, so the finger stays anchored.
    /// </summary>
    private float listPositionWhenTouchingStarted;

    /// <summary>
    /// Fractional offset of the view from currentSelectedWorld, in world units; it is rebased into
    /// -0.5..0.5 whenever it rounds to a whole world.
    /// </summary>
    private float listPosition;

    /// <summary>
    /// Whether the last release ended a drag; only then can a new press catch the coasting list.
    /// </summary>
    private bool lastMoveWasFromDrag;

    private float totalMouseMoveDistance;

    private Vector3 previousMousePosition;

    /// <summary>
    /// Per-tick speed a flick needs to move one world when it would otherwise settle back, before
    /// the aspect-ratio adjustment.
    /// </summary>
    public float minVelocityThreshold = 0.2f;

    /// <summary>
    /// Number of worlds still to scroll for a switchToWorld request; zero means none is pending.
    /// </summary>
    private int switchWorldUnlock;

    public const float e = (float)Math.E;

    /// <summary>
    /// Natural log of 0.9, so e raised to frictionLog * ticks equals 0.9 per tick: velocity keeps
    /// 90% per 1/120 s and 81% over a 60 fps frame.
    /// </summary>
    private static float frictionLog = Mathf.Log(0.9f);
}
