/*
 * Plays back a recorded challenge opponent. Once the challenge info has recorded input and all
 * level chunks are loaded, SpawnBiped builds linked head, body and leg slices from the opponent's
 * customisation, and Update and FixedUpdate step them. The first FixedUpdate after the player
 * starts stepping gives the recorded input to the legs and flags a respawn, which Update carries
 * out in the ChallengePrepare state. LateUpdate builds a floating score counter with a name tag
 * and an arrow, keeps it over the opponent's feet, and blends it toward the menu's opponent score
 * slot. When no challenge is loaded, everything is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengerBiped : MonoBehaviour
{

    public HeadSlice head { get; private set; }
    public BodySlice body { get; private set; }
    public BiPed legs { get; private set; }
    public int currentScore = 0;
    FontRenderer nameTag;
    FontRenderer arrow;
    NumericCounter counter;
    public InputRecording inputRecording;
    bool needReset;
    Vector3 spawnedPos;
    MaterialPropertyBlock rendererProps;
    float currentNameTagWorldX = 0;
    float currentNameTagWorldXVelocity = 0;
    public bool allowAutoStep = true;

    
    /// <summary>
    /// LateUpdate passes one shared property block for all three slices, so they share the same
    /// cutout value.
    /// </summary>
    public void SetPropertyBlockOnRenderers(List<CharacterSlice.CharacterMeshRenderer> renderers, MaterialPropertyBlock properties)
    {
        for (int i = 0; i < renderers.Count; i++)
        {
            renderers[i].renderer.SetPropertyBlock(properties);
        }
    }
    
    public void Update()
    {
        // Without a loaded challenge, the character and its counter are torn down on every frame.
        if(!Game.Instance.IsChallengeLoaded)
        {
            DestroyCharacter();
            return;
        }
        // Called every frame; it returns at once while legs exist or while recorded input or level
        // chunks are missing.
        SpawnBiped();
        if(legs != null)
        {
            foreach(CharacterRigidbody r in legs.allBodies)
            {
                r.isKinematic = false;
            }
            // needReset is set by FixedUpdate when the legs first get recorded input. The respawn
            // happens only in the ChallengePrepare menu state, and the flag stays set until then.
            if(Game.Instance.menuState == MenuState.ChallengePrepare && needReset)
            {
                needReset = false;
                DestroyCharacter();
                SpawnBiped();
            }
            // Checked again because the respawn can end without legs when SpawnBiped's
            // preconditions fail.
            if(legs != null)
            {

                // All three slices are placed at spawnedPos, not at this object's position.
                // Creation, property updates and stepping each run across all three slices, legs
                // first.
                legs.AttemptCreation(spawnedPos, transform.rotation, transform.lossyScale);
                body.AttemptCreation(spawnedPos, transform.rotation, transform.lossyScale);
                head.AttemptCreation(spawnedPos, transform.rotation, transform.lossyScale);
                legs.UpdateBodyProperties();
                body.UpdateBodyProperties();
                head.UpdateBodyProperties();
                legs.Update();
                body.Update();
                head.Update();
            }
        }
    }
    
    public void FixedUpdate()
    {
        if(legs != null)
        {
            // Recorded input is attached only after the player starts stepping, and the flag makes
            // Update rebuild the character.
            if(legs.recordedInput == null && Game.Instance.HasPlayerStartedStepping)
            {
                legs.recordedInput = SteppyChallenges.currentChallengeInfo.recordedInput;
                needReset = true;
            }
            if(!legs.hasFallenOver && legs.recordedInput != null)
            {
                // A living opponent with recorded input falls over (Stretch death, at its front
                // foot) once gameplay ends or the delivery truck's StopDeepLink is set.
                if(!Game.Instance.IsInGameplay || MainButtons.Instance.deliveryTruck.StopDeepLink)
                {
                    legs.FallOver(BiPed.DeathType.Stretch, legs.inFrontFoot);
                }
            }
            legs.FixedUpdate();
        }
        if(body != null)
        {
            body.FixedUpdate();
        }
        if(head != null)
        {
            head.FixedUpdate();
        }
    }

    /// <summary>
    /// Builds the slices once per character, so a call while legs exist does nothing. Customisation
    /// values go through Convert.ToInt32, and BeFemale is true for any nonzero value. The legs get
    /// forced links to the head and body, and the head and body link back to the legs.
    /// </summary>
    public void SpawnBiped()
    {
        SteppyChallenges.ChallengeInfo ci = SteppyChallenges.currentChallengeInfo;
        if(ci.recordedInput == null || !Game.Instance.levelChunks.allChunksAreLoaded)
        {
            return;
        }
        if(this.legs != null)
        {
            return;
        }

        currentScore = 0;
        
        SteppyChallenges.CharacterCustomisation c = ci.characterCustomization;
        int headIndex = System.Convert.ToInt32(c.Head);
        int bodyIndex = System.Convert.ToInt32(c.Body);
        int legsIndex = System.Convert.ToInt32(c.Legs);
        bool beFemale = c.BeFemale == 0 ? false : true;
        this.head = CharacterSlice.CreateSlice(CharacterSliceProperties.GetPropertiesForCharacterAndType(headIndex, CharacterPart.Head), beFemale) as HeadSlice;
        this.body = CharacterSlice.CreateSlice(CharacterSliceProperties.GetPropertiesForCharacterAndType(bodyIndex, CharacterPart.Body), beFemale) as BodySlice;
        this.legs = CharacterSlice.CreateSlice(CharacterSliceProperties.GetPropertiesForCharacterAndType(legsIndex, CharacterPart.Legs), beFemale) as BiPed;
        this.legs.forcedHeadSlice = this.head;
        this.head.forcedBiPedConnection = this.legs;
        this.legs.forcedBodySlice = this.body;
        this.body.forcedBiPedConnection = this.legs;
        this.head.zoomedInAmount = 1;
        this.body.zoomedInAmount = 1;
        this.legs.zoomedInAmount = 1;
        this.head.characterType = CharacterType.ChallengeOpponent;
        this.body.characterType = CharacterType.ChallengeOpponent;
        this.legs.characterType = CharacterType.ChallengeOpponent;

        // The opponent keeps this object's y and z but sits at x = -opponentPlayerOffset, e.g. an
        // offset of 1.2 gives x = -1.2. LateUpdate compares this x with -0.6 to choose the layer
        // and the cutout value.
        spawnedPos = transform.position;
        spawnedPos.x = -World.Instance.opponentPlayerOffset;
    }


    public void LateUpdate()
    {
        if(Game.Instance.IsChallengeLoaded)
        {
            SteppyChallenges.ChallengeInfo ci = SteppyChallenges.currentChallengeInfo;
            // Built once per character: a NumericCounter under the game root, with a name tag 0.25
            // above it and an arrow 0.25 below it as children. Setting currentNameTagWorldX to -10
            // marks the tag as not yet placed.
            if(counter == null)
            {
                GameObject holder = new GameObject("PlayerScore", typeof(NumericCounter));
                holder.transform.SetParent(Game.Instance.rootTransform);
                GameObject nameHolder = new GameObject("NameTag", typeof(FontRenderer));
                GameObject arrowHolder = new GameObject("Arrow", typeof(FontRenderer));
                nameHolder.transform.SetParent(holder.transform, false);
                arrowHolder.transform.SetParent(holder.transform, false);
                counter = holder.GetOrCreateComponent<NumericCounter>();
                counter.desiredValue = 0;
                counter.drawZero = true;
                counter.transform.localRotation = Quaternion.Euler(0, -90, 0);
                counter.fontSize = 0.5f;
                counter.castShadows = false;
                counter.alpha = 0.34f;
                nameHolder.transform.localPosition = Vector3.up * 0.25f;
                nameTag = nameHolder.GetOrCreateComponent<FontRenderer>();
                nameTag.maxLines = 1;
                nameTag.maxWidth = 45;
                nameTag.fontSize = 0.35f;
                nameTag.alignment.x = 0;
                nameTag.castShadows = false;
                arrowHolder.transform.localPosition = -Vector3.up * 0.25f;
                currentNameTagWorldX = -10;
                currentNameTagWorldXVelocity = 0;
                arrow = arrowHolder.GetOrCreateComponent<FontRenderer>();
                arrow.maxLines = 1;
                arrow.SetActualText(">");
                arrow.fontSize = 0.35f;
                arrow.alignment.x = 0;
                arrow.castShadows = false;
                arrow.alignment = new Vector3(0.1f, 0.5f, 0.5f);
            }
            

            int newLayer = Layers.UI.Index;
            // Timed scores are counted in tenths of a second (12.34 s becomes 123) and shown with
            // the decimal point at index 1.
            counter.useDecimalPointAtIndex = World.Instance.scoreType == World.ScoreType.TIMED ? 1 : 0;
            if(nameTag != null)
            {
                if(ci.opponentPlayer.username.IsNullOrEmpty())
                {
                    nameTag.translationKey = Strings.DefaultOpponentPlayerName;
                }
                else
                {
                    nameTag.SetActualText(ci.opponentPlayer.username);
                }
            }
            if(counter != null)
            {
                Vector3 pos = counter.transform.position;
                // addToLocation blends the counter from its in-world spot (0) to the menu slot
                // (1). It starts from the camera's in-game/menu blend and can be overridden
                // further down.
                float addToLocation = Game.Instance.currentCameraLerpBetweenInGameAndMenu;
                // An opponent left of x = -0.6 draws its labels on UI_World3D while the blend is
                // under 0.5; otherwise they go on UI.
                if(spawnedPos.x < -0.6f && addToLocation < 0.5f)
                {
                    newLayer = Layers.UI_World3D.Index;
                }
                float counterScale = 1;
                float fadeAlpha = 1;
                float alignment = 0.5f;
                float textWidth = 0.5f;
                float textScaleWhenPlayerDied = 1;
                if(nameTag != null)
                {
                    // The text width is the rendered width, capped at maxWidth converted to world
                    // units.
                    textWidth = Utils.Min(nameTag.localBoundsSize.x, nameTag.maxWidth * nameTag.unitsPerFontTexel);
                }
                // Zero is drawn only when opponentBestScore is not negative.
                counter.drawZero = ci.opponentBestScore >= 0;
                Vector3 worldPosToLookAt = Vector3.zero;
                int scoreToUse = 0;
                // An active camera override hides the counter, and the unpause overlay shrinks it
                // as the overlay appears.
                if(MainCamera.overrideCameraState.IsValid)
                {
                    counterScale = 0;
                }
                counterScale *= Mathf.Clamp01(1 - MainButtons.Instance.UnpauseState.visibility);
                    if(legs != null)
                    {
                        // With per-score data the live playback score is shown. Otherwise the best
                        // score, clamped to 0, is set at once and, outside timed mode, the counter
                        // is reset to it.
                        if(ci.recordedInput != null && ci.recordedInput.scoreData.Count > 0)
                        {
                            scoreToUse = legs.recordedInputPlaybackState.currentScore;
                        }
                        else
                        {
                            scoreToUse = Utils.Max(ci.opponentBestScore, 0);
                            counter.desiredValue = scoreToUse;
                            if(World.Instance.scoreType != World.ScoreType.TIMED)
                            {
                                counter.Reset();
                            }
                        }
                        float position = legs.averageFootPos.z;
                        // The -10 marker makes the first frame snap to the feet' z; later frames
                        // SmoothDamp toward it with a 0.1 s smoothing time.
                        if(currentNameTagWorldX <= -10)
                        {
                            currentNameTagWorldX = position;
                        }
                        currentNameTagWorldX = Mathf.SmoothDamp(currentNameTagWorldX, position, ref currentNameTagWorldXVelocity, 0.1f);
                        Vector3 worldPos = Vector3.forward * currentNameTagWorldX + Vector3.up * 2;
                        // Narrow screens (aspect ratio below 0.6) lift the label by 0.66.
                        if(Game.aspectRatio < 0.6f)
                        {
                            worldPos.y += 0.66f;
                        }
                        
                        worldPosToLookAt = Vector3.forward * currentNameTagWorldX;
                        // fadeAlpha is 0.34 when the player's z is within 0.5 of the tag and rises
                        // to 0.85 at 1.5 or more; at a distance of 1 it is 0.595.
                        fadeAlpha = Mathf.Lerp(0.34f, 0.85f, Mathf.InverseLerp(0.5f, 1.5f, Utils.Abs(BiPed.InstancePos.z - currentNameTagWorldX)));
                        if(rendererProps == null)
                        {
                            rendererProps = new MaterialPropertyBlock();
                        }
                        
                        // The cutout value is 0 for an opponent left of x = -0.6. Otherwise it is
                        // 1 - fadeAlpha, so it grows as the player moves closer.
                        if(spawnedPos.x < -0.6f)
                        {
                            rendererProps.SetFloat("_CuttoutMaskScalar", 0);
                        }
                        else
                        {
                            rendererProps.SetFloat("_CuttoutMaskScalar", 1 - fadeAlpha);
                        }
                        SetPropertyBlockOnRenderers(legs.renderers, rendererProps);
                        SetPropertyBlockOnRenderers(body.renderers, rendererProps);
                        SetPropertyBlockOnRenderers(head.renderers, rendererProps);

                        // The label sits 0.65 right of the opponent's x.
                        float worldX = 0.65f + spawnedPos.x;
                        worldPos.x = worldX;
                        // lowZ and highZ are the z values returned for screen x 0.05 and 0.95 at
                        // this label x and y.
                        float lowZ = PositionInFrontOfCamera.GetWorldPosWithWorldXWorldYScreenX(worldPos.x, worldPos.y, 0.05f, MainCamera.Instance).z;
                        float highZ = PositionInFrontOfCamera.GetWorldPosWithWorldXWorldYScreenX(worldPos.x, worldPos.y, 0.95f, MainCamera.Instance).z;
                        float padding = textWidth * 0.5f;
                        // alignment is 0 at lowZ and reaches 0.5 one padding (half the text width)
                        // inside it, then rises to 1 at highZ. For example, padding 0.25 and z =
                        // lowZ + 0.125 give 0.25.
                        alignment = Mathf.InverseLerp(lowZ, lowZ + padding, worldPos.z) * 0.5f + Mathf.InverseLerp(highZ - padding, highZ, worldPos.z) * 0.5f;
                        // While the player is alive and the opponent is stepping, the counter
                        // stays fully in the world. Once the full menu has been reached since the
                        // player died, it moves fully to the menu slot.
                        if(!Game.Instance.HasPlayerDied && legs.HasStartedStepping)
                        {
                            addToLocation = 0;
                        }

                        if(Score.Instance.hasReachedFullMenuSincePlayerDied)
                        {
                            addToLocation = 1;
                        }

                        // The closer the counter is to the menu slot, the more its alignment
                        // returns to the centre.
                        alignment = Mathf.Lerp(alignment, 0.5f, addToLocation);

                        worldPos.z = Mathf.Clamp(worldPos.z, lowZ, highZ);
                        // pos becomes the point where the camera ray through worldPos meets the
                        // plane x = worldX. If the ray misses, pos keeps the counter's current
                        // position.
                        Plane p = new Plane();
                        p.SetNormalAndPosition(Vector3.left, Vector3.right * worldX);
                        Ray ray = new Ray();
                        ray.direction = (worldPos - MainCamera.InstancePos).normalized;
                        ray.origin = MainCamera.InstancePos;
                        float dist = 0;
                        if(p.Raycast(ray, out dist))
                        {
                            pos = ray.GetPoint(dist);
                        }
                    }
                    else
                    {
                        // Without legs, the counter is only as visible as the menu blend and
                        // always sits at the menu slot.
                        counterScale *= addToLocation;
                        addToLocation = 1;
                    }
                // Timed mode scores tenths of seconds spent stepping. Setting
                // textScaleWhenPlayerDied to the blend makes the in-world timed counter's font
                // size 0 at blend 0; at blend 0.5 it is Lerp(0.25, scaleWhenInMenu, 0.5).
                if(World.Instance.scoreType == World.ScoreType.TIMED)
                {
                    if(legs != null)
                    {
                        scoreToUse = Mathf.FloorToInt(legs.totalTimeAliveStepping * 10);
                    }
                    textScaleWhenPlayerDied = addToLocation;
                }
                // A missing opponent, or one that has fallen and will not auto-revive, shows its
                // best score instead.
                if((legs == null || (legs.hasFallenOver && !legs.WillAutoRevive)))
                {
                    scoreToUse = Utils.Max(ci.opponentBestScore, 0);
                }
                counter.desiredValue = scoreToUse;
                if(addToLocation > 0)
                {
                    pos = Vector3.Lerp(pos, MainButtons.Instance.opponentChallengePlayerUI.scorePosition.position, addToLocation);
                }
                // The counter stays active while the main menu canvas is active or the blend is
                // below 0.2.
                counter.gameObject.SetActive(MainButtons.Instance.mainMenuCanvas.gameObject.activeSelf || addToLocation < 0.2f);
                counter.alignment = alignment;
                if(nameTag != null)
                {
                    Vector3 nameTagPos = nameTag.transform.localPosition;
                    // The name tag moves left by alignment times its width, e.g. width 2 at
                    // alignment 0.5 gives x = -1.
                    nameTagPos.x = -textWidth * alignment;
                    nameTagPos.y = Mathf.Lerp(0.25f * textScaleWhenPlayerDied, 0.2925f, addToLocation);
                    nameTag.transform.localPosition = nameTagPos;
                }
                counter.transform.position = pos;
                counter.transform.localScale = Vector3.one * counterScale;
                if(arrow != null)
                {
                    // The arrow moves up to 0.125 against the text alignment. It then turns in the
                    // y-z plane toward the point where the camera ray through the feet line at y =
                    // 0 meets the arrow's x plane.
                    arrow.transform.localPosition = new Vector3(-(alignment - 0.5f) * 0.25f, -0.3f, 0);
                    Vector3 myWorldPos = arrow.transform.position;
                    Ray ray = new Ray();
                    ray.origin = MainCamera.InstancePos;
                    ray.direction = (worldPosToLookAt - MainCamera.InstancePos).normalized;
                    Plane p = new Plane();
                    p.SetNormalAndPosition(Vector3.left, Vector3.right * myWorldPos.x);
                    float dist = 0;
                    if(p.Raycast(ray, out dist))
                    {
                        Vector3 intersectPosition = ray.GetPoint(dist);
                        Vector3 diff = intersectPosition - myWorldPos;
                        arrow.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(diff.y, diff.z) * Mathf.Rad2Deg);
                    }
                    arrow.fontSize = 0.35f * Utils.LinearInverse(addToLocation);
                }
                counter.insideColor = GlobalReferences.Instance.opponentPlayerTextColor;
                nameTag.color = GlobalReferences.Instance.opponentPlayerTextColor;
                arrow.color = GlobalReferences.Instance.opponentPlayerTextColor;
                counter.fontSize = Mathf.Lerp(textScaleWhenPlayerDied * 0.5f, Score.Instance.scaleWhenInMenu, addToLocation);
                nameTag.fontSize = Mathf.Lerp(0.35f, 0.13f, addToLocation);
                // Alpha moves halfway toward 0.5 and then toward 1 with the blend, e.g. 0.85 at
                // blend 0 gives 0.675.
                fadeAlpha = Mathf.Lerp(fadeAlpha, 0.5f, 0.5f);
                fadeAlpha = Mathf.Lerp(fadeAlpha, 1, addToLocation);
                counter.alpha = fadeAlpha;
                nameTag.alpha = fadeAlpha;
                arrow.alpha = fadeAlpha;
                counter.gameObject.layer = newLayer;
                nameTag.gameObject.layer = newLayer;
                arrow.gameObject.layer = newLayer;
            }
        }
    }

    /// <summary>
    /// Destroying the counter's GameObject also removes the name tag and the arrow, which are its
    /// children, so their references only need clearing.
    /// </summary>
    public void DestroyCharacter()
    {
        if(head != null)
        {
            head.Destroy();
            head = null;
        }
        if(body != null)
        {
            body.Destroy();
            body = null;
        }
        if(legs != null)
        {
            legs.Destroy();
            legs = null;
        }
        if(counter != null)
        {
            Destroy(counter.gameObject);
            counter = null;
        }
        nameTag = null;
        arrow = null;
    }
}
