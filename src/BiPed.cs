/*
 * Drives a two-footed ragdoll character: held input lifts and swings one foot at a time, and
 * physics forces hold up the pelvis, torso, arms and head. Death and a rewind revive are handled
 * here too. FixedUpdate is the per-tick driver. It handles recorded resurrect events and auto
 * revive, pulls back bodies with invalid positions, and then either replays stored frames
 * backwards during a revive or stores frames while a foot is airborne. It then runs UpdateAlive
 * while alive and applies post-death forces. FallOver sets deathType together with the frame and
 * time of death, and StartRevive sets playbackwardsFrame so the replay ends in Resurect.
 * currentFootIndex, recordedFrames and the step flags are shared by all of these paths.
 */
using UnityEngine;
using System;
using UnityEngine.Profiling;
using UnityEngine.Assertions;

public class BiPed : CharacterSlice
{
    /// <summary>
    /// Tuning values for walking, posture, dancing and death. They are read through
    /// movementProperties, which returns the one instance held by Game, so every BiPed uses the
    /// same values.
    /// </summary>
    [Serializable]
    public class MovementProperties{
        public bool isInvincible;
        public float footSpeed = 1;
        public float forwardAcceleration = 1;
        public float upSpeed = 1;
        public float downSpeed = 1;
        public float xCorrectSpeed = 5;
        public float xFriction = .9f;
        public float yFrictionWhenLiftingFoot = .5f;
        public float zFrictionWhenDroppingFoot = .95f;
        public float zFrictionWhenTouchingGround = .95f;
        public float groundedFootSpeed = 1;
        public float groundedForwardAcceleration = 1;
        public float footAngleWhenFullyStretched = 75;
        public float spreadLengthOfFullAngle = 1.9f;
        public float angleGroundedFootFromStretchepPercentage = .5f;
        /// <summary>
        /// hasStretchedToFar multiplies this by averageLegLength. With averageLegLength 1 and the
        /// default 2.5, soles 2.499 or more apart count as overstretched.
        /// </summary>
        public float fullySpreadLength = 2.5f; // in legnth measurements, the length at which the foot has to be dropped
        public float stretchWarningTime = .2f;
        /// <summary>
        /// Scaled by averageLegLength in UpdateAlive. If the predicted landing of the lifted foot
        /// is further than this ahead of the other sole, the lift is given up.
        /// </summary>
        public float maxGroundedDistanceBetweenFeet = 2;
        public float footSpeedVariance = 1;
        public float footSpeedChangeTimeMin = 1;
        public float footSpeedChangeTimeMax = 1.5f;

        public float footMassWhenBeingLifted = .2f;
        public float footDragWhenBeingLifted = 5;

        public float pelvicForce = 100;
        public float pelvicRotationFixForce = 100;
        public AnimationCurve pelvisBob;
        public Vector3 pelvisFriction = Vector3.one;

        public float maxForwardStep = .4f;
        public float pelvisForwardAmount = .5f;
        public bool dieFromSteppingTooFar;
        public float bodyDensity = 0.4f;
        public float stepMinHeight = .05f;
        public float stepTopHeight = .3f;
        public AnimationCurve frontFootDropCurve;
        public float speedupAmountFromNotStopping = 1.15f;
        public float speedupFromNotStoppingStartTime = 1;
        public float speedupFromNotStoppingFullTime = 5;

        public AnimationCurve danceRotation;
        public AnimationCurve dancePelvisX;
        public AnimationCurve dancePelvisY;
        public AnimationCurve dancePelvisZ;

        /// <summary>
        /// Seconds of unscaled time after death before Update plays the head slice's death voice
        /// line; it plays at most once per death.
        /// </summary>
        public float delayBeforePlayingDeathVO = .25f;
    }

    /// <summary>
    /// hasFallenOver is simply deathType != NotDead. FallOver also concatenates the value's name
    /// into an inventory key of the form "DeathCount_" plus the name, so renaming an entry changes
    /// which counter is incremented.
    /// </summary>
    public enum DeathType
    {
        NotDead,
        Crack,
        Stretch,
        HitByCar,
        Burned,
        MenuSwap,
        CaughtPlayer,
        ReachedCheckpoint,
        Ice,
        Count,
    }

    /// <summary>
    /// When set, desiredBodySlice returns this instead of asking the turn table. Destroy clears it,
    /// and DestroyActiveDeadInstance destroys it along with the legs.
    /// </summary>
    public BodySlice forcedBodySlice;
    public HeadSlice forcedHeadSlice;

    public GameObject crackDeathEffectPrefab;

    /// <summary>
    /// Incremented each time StartRevive begins a rewind.
    /// </summary>
    public int numberOfRevives;

    /// <summary>
    /// Set by FootTouchedCrack and FootTouchDangerPaver after a successful FallOver. FixedUpdate
    /// checks whether it is explosive to cut the post-death acceleration short.
    /// </summary>
    public Crack killedByCrack;
    /// <summary>
    /// Set by every successful FallOver and cleared by Resurect. The post-death block of
    /// FixedUpdate reads it on every tick while hasFallenOver holds, and StartRevive compares it to
    /// currentFoot to choose how far to rewind.
    /// </summary>
    public Foot footThatCausedDeath;

    float timeOfNextLetGo;

    /// <summary>
    /// Starts empty and is filled by SliceCreated, one entry per body whose name starts with
    /// "Foot". currentFoot picks by parity, and the posture code indexes feet[0] and feet[1]
    /// directly, so the walking code expects two feet.
    /// </summary>
    public Foot[] feet = new Foot[]{};

    /// <summary>
    /// Step counter. Its parity chooses currentFoot, UpdateAlive increments it once per completed
    /// step, and StartRevive lowers it by one or two.
    /// </summary>
    int _currentFootIndex;

    /// <summary>
    /// differenceBetweenSoles at the moment the current foot was lifted. The lift height curve in
    /// UpdateAlive is driven by how much the spread has grown since then.
    /// </summary>
    float backFootDistanceWhenPickedUp;
    bool hasStartedStepping;
    /// <summary>
    /// Set by the first held input in UpdateAlive and not reset anywhere in this class. Until it is
    /// set, the next foot is pushed to the ground and no foot is moved forwards.
    /// </summary>
    bool hasHasInputDown;
    public bool autoInputHeld;
    public bool slidOverCrack = false;
    public InputRecording recordedInput;
    /// <summary>
    /// startedReadingFromFixedFrame is 0 until UpdateAlive sets it on a challenge opponent's first
    /// alive tick. Every playback read checks that it is above 0.
    /// </summary>
    public InputRecording.PlaybackState recordedInputPlaybackState = new InputRecording.PlaybackState();
    public Crack lastCrackSteppedOver;
    
    /// <summary>
    /// Starts high so the head shows the "Normal" mesh until the first panting trigger resets it to
    /// 0.
    /// </summary>
    float pantingTimer = 100;

    /// <summary>
    /// Number of body and camera frames available for a rewind. RestartRecording trims it at each
    /// lift so it spans only the previous step and the current one.
    /// </summary>
    int recordedFrames;
    /// <summary>
    /// Ticks counted since the current lift. FixedUpdate stores a frame only when this is a
    /// multiple of 4.
    /// </summary>
    int currentStepFrameIndex;
    /// <summary>
    /// How many of recordedFrames belong to the step before the current one. StartRevive drops them
    /// when the foot that died is the current foot.
    /// </summary>
    int previouslyRecordedFrames;
    /// <summary>
    /// Both are recomputed in SliceCreated from groin-to-ankle distances; the defaults apply only
    /// before that. averageLegLength scales the stretch limits and the pelvis height.
    /// </summary>
    public float totalLegLength = 2;
    public float averageLegLength = 1;

    ParticleTimeUnscaled stretchFeedbackInstance;

    /// <summary>
    /// -1 means the stretch feedback has not started; Resurect restores it to -1.
    /// </summary>
    public float startedStretchFeedbackAtUnscaledTime = -1;
    /// <summary>
    /// -1 when not rewinding. StartRevive sets it to recordedFrames, and FixedUpdate counts it down
    /// by one per tick while restoring stored frames until it reaches 0.
    /// </summary>
    int playbackwardsFrame = -1;
    public Vector3 wasHitByCarAtPoint = Vector3.zero;
    
    AudioSource lavaSinkSoundSource;

    bool hasAttachedBurnedFX;
    /// <summary>
    /// Starts far in the past so timeSinceBurned and TimeSinceMonsterCollision begin large.
    /// </summary>
    public float m_lastBurnedAtTime = -100;
    public float lastMonsterCollision = -100;
    
    public DeathType m_deathType;
    float m_unscaledTimeOfDeath;
    int m_fixedFrameOfDeath;

    /// <summary>
    /// A dead character kept around as a corpse. While it is set, Instance returns it instead of
    /// the turn table's selected legs.
    /// </summary>
    public static BiPed ActiveDeadInstance = null;

    float startedSteppingAtUnscaledTime = -1;
    public int startedSteppingOnFixedFrame;
    public float currentSpeedMultiplier = 1f;

    public float dontPlayImpactSoundUntilAfterUnscaledTime = -1;

    /// <summary>
    /// Only the main player, or a challenge opponent on a race track, has a ground. Every other
    /// BiPed gets null, and the crack, combo and resurrect code skip their ground work when it is
    /// null.
    /// </summary>
    public Ground ground
    {
        get{
            if( characterType == CharacterType.ChallengeOpponent && World.Instance.worldType == WorldType.RaceTrack ){
                return Game.Instance.opponentPlayerGround;
            }
            else if( characterType == CharacterType.MainPlayer ){
                return Game.Instance.mainPlayerGround;
            }
            else{
                return null;
            }
        }
    }

    public AllBodies allBodies
    {
        get{
            return AllBodies.ForBiPed( this );
        }
    }

    public CharacterRigidbody pelvis
    {
        get{
            return baseBody;
        }
    }
    /// <summary>
    /// Clears the static reference first, so Instance cannot hand out this destroyed slice. It also
    /// drops the forced slices before the base teardown.
    /// </summary>
    public override void Destroy ()
    {
        if( ActiveDeadInstance == this )
        {
            ActiveDeadInstance = null;
        }
        forcedHeadSlice = null;
        forcedBodySlice = null;
        base.Destroy ();
    }
    /// <summary>
    /// Hides the base property with the legs-specific type; the cast yields null if the base
    /// properties are of another type.
    /// </summary>
    new public LegsSliceProperties properties
    {
        get{
            return base.properties as LegsSliceProperties;
        }
    }

    /// <summary>
    /// The forced slice wins; otherwise the turn table is queried on every access. Hot paths such
    /// as UpdateAlive therefore repeat that lookup many times per tick.
    /// </summary>
    public BodySlice desiredBodySlice
    {
        get{
            if( forcedBodySlice != null )
            {
                return forcedBodySlice;
            }
            return CharacterTurnTable.Instance.GetMatchingSlice( this, CharacterSlice.Type.Body ) as BodySlice;
        }
    }

    public HeadSlice desiredHeadSlice
    {
        get{
            if( forcedHeadSlice != null )
            {
                return forcedHeadSlice;
            }
            return CharacterTurnTable.Instance.GetMatchingSlice( this, CharacterSlice.Type.Head ) as HeadSlice;
        }
    }

    /// <summary>
    /// The body slice's connectFromBody stands in as the belly rigidbody, and it is null when no
    /// body slice is found. head below works the same way with the head slice.
    /// </summary>
    public CharacterRigidbody belly
    {
        get{
            BodySlice slice = desiredBodySlice;
            if( slice != null )
            {
                return slice.connectFromBody;
            }
            return null;
        }
    }

    public CharacterRigidbody head
    {
        get{
            HeadSlice slice = desiredHeadSlice;
            if( slice != null )
            {
                return slice.connectFromBody;
            }
            return null;
        }
    }

    /// <summary>
    /// With matchAll, legs, body and head properties must all equal the given set; otherwise any
    /// one match is enough. Both branches read the properties of desiredBodySlice and
    /// desiredHeadSlice.
    /// </summary>
    public bool HasMatchingProperty( CharacterProperties prop, bool matchAll )
    {
        if( matchAll == true )
        {
            return properties == prop.legs && desiredBodySlice.properties == prop.body && desiredHeadSlice.properties == prop.head;
        }
        else
        {
            return properties == prop.legs || desiredBodySlice.properties == prop.body || desiredHeadSlice.properties == prop.head;
        }
    }

    /// <summary>
    /// Shared through Game, so changing a value here affects every character at once.
    /// </summary>
    public MovementProperties movementProperties{
        get{
            return Game.Instance.movementProperties;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="BiPed"/> has started stepping.
    /// </summary>
    /// <value><c>true</c> if has started stepping; otherwise, <c>false</c>.</value>
    public bool HasStartedStepping{
        // Also true after falling over. The timing properties built on it therefore keep reporting
        // after a death, even for a character that never stepped.
        get{
            return hasStartedStepping || hasFallenOver;
        }
    }

    /// <summary>
    /// This is the main foot index, the current foot with respect to which direction we're going
    /// We dont support going backwards, so this value will never go down (as the player progresses)
    /// </summary>
    /// <value>The index of the current foot.</value>
    int currentFootIndex{
        // The counter rises by one per completed step in UpdateAlive, but StartRevive subtracts
        // one or two from it to replay earlier steps.
        get{
            return _currentFootIndex;
        }
        set{
            _currentFootIndex = value;
        }
    }
    
    /// <summary>
    /// Whether the player has picked up the foot to move
    /// </summary>
    /// <value><c>true</c> if this instance has lifted current foot; otherwise, <c>false</c>.</value>
    public bool hasLiftedCurrentFoot
    {
        get;
        private set;
    }

    /// <summary>
    /// We've picked up the foot but then decided to place it back down immediately because the player moved their finger off
    /// </summary>
    /// <value><c>true</c> if this instance has given up lifting current foot; otherwise, <c>false</c>.</value>
    public bool hasGivenUpLiftingCurrentFoot
    {
        get;
        private set;
    }

    /// <summary>
    /// Incremented at the top of each FixedUpdate. It is the clock for input recording, playback,
    /// death timing and lift timing.
    /// </summary>
    public int fixedFrameCount
    {
        get;
        private set;
    }

    // true if the foot has been put back down to the ground
    bool hasStoppedLiftingCurrentFoot{
        // True once a lifted foot is back on the ground or has been told to fall to it.
        // UpdateAlive uses it to advance to the next foot before starting a new lift.
        get{
            return hasLiftedCurrentFoot && (currentFoot.isAttachedToGround || currentFoot.needsToTouchGround);
        }
    }

    /// <summary>
    /// -1 while no lift is in progress; fixedFramesSinceCurrentFootWasLifted then reports -1 as
    /// well.
    /// </summary>
    int startedLiftingCurrentFootAtFixedFrame = -1;
    
    /// <summary>
    /// Smoothed head turn. Each alive tick it moves 5% toward the newly desired offset, and it
    /// jumps straight there when a look-at target is set.
    /// </summary>
    public Quaternion currentHeadForwardsOffset = Quaternion.identity;
    /// <summary>
    /// Vector3.zero means no target. UpdateAlive consumes a target on the tick it is used by
    /// resetting it to zero, so callers must set it again every tick.
    /// </summary>
    public Vector3 lookatPosition = Vector3.zero;

    /// <summary>
    /// The state we're currently in, gives us a hint if the player died and how
    /// </summary>
    public DeathType deathType
    {
        get{
            return m_deathType;
        }
        set{
            m_deathType = value;
        }
    }

    /// <summary>
    /// minTimeAttached stays at float.MaxValue when not stepping or when fallen, which gives false.
    /// Any airborne foot forces it to 0, which gives true. Example: both feet grounded for 0.1 and
    /// 0.4 seconds gives a minimum of 0.1, below 0.25, so music plays; both feet grounded for 0.3
    /// seconds stops it.
    /// </summary>
    public bool playMusic{
        get{
            if( DebugOptions.AllowMusic )
            {
                float minTimeAttached = float.MaxValue;
                if( !hasFallenOver && HasStartedStepping)
                {
                    foreach (var foot in feet) {
                        if( foot.isAttachedToGround ){
                            minTimeAttached = Mathf.Min( minTimeAttached, foot.attachedToGroundForTime );
                        }
                        else{
                            minTimeAttached = 0;
                        }
                    }
                }
                return minTimeAttached < .25f;
            }
            return false;
        }
    }

    public float unscaledTimeOfDeath{
        get{
            return m_unscaledTimeOfDeath;
        }
    }

    /// <summary>
    /// Returns -1 while alive, so Update's comparison against the death voice delay never passes
    /// before a death.
    /// </summary>
    public float unscaledTimeSinceDeath{
        get{
            if( hasFallenOver )
            {
                return Game.unscaledTime - m_unscaledTimeOfDeath;
            }
            return -1;
        }
    }

    /// <summary>
    /// Returns 0 while alive, so totalFramedAliveStepping subtracts nothing.
    /// </summary>
    public int fixedFramesSinceDeath{
        get{
            if( hasFallenOver )
            {
                return fixedFrameCount - m_fixedFrameOfDeath;
            }
            return 0;
        }
    }

    public float timeSinceBurned{
        get{
            return Time.time - m_lastBurnedAtTime;
        }
    }

    public float TimeSinceMonsterCollision
    {
        get{
            return Time.time - lastMonsterCollision;
        }
    }

    public bool isReversingDeath
    {
        get{
            return playbackwardsFrame >= 0;
        }
    }

    /// <summary>
    /// Runs from 0 at the start of a rewind to 1 at its end. Example: recordedFrames 20 with
    /// playbackwardsFrame 5 gives 1 - 0.25 = 0.75.
    /// </summary>
    public float amountThroughResurection
    {
        get{
            return 1f - ( playbackwardsFrame / ((float)recordedFrames) );
        }
    }
    
    /// <summary>
    /// Starts a rewind only when the character is dead and not already rewinding. It lowers the
    /// step index so that stepping resumes from an earlier foot, removes all cars, and points
    /// playbackwardsFrame at the newest stored frame for FixedUpdate to count down.
    /// </summary>
    public bool StartRevive()
    {
        if( isReversingDeath == false && hasFallenOver )
        {
            numberOfRevives ++;
            Game.Instance.DoTimeSlowdown();
            // If the current foot caused the death, only the current step's frames are replayed
            // and the index steps back one. Otherwise both stored steps are replayed and the index
            // steps back two.
            if( footThatCausedDeath == currentFoot ){
                recordedFrames -= previouslyRecordedFrames;
                previouslyRecordedFrames = 0;
                currentFootIndex--;
            }
            else{
                currentFootIndex -= 2;
            }
            
            Car.RemoveAllCars();
            playbackwardsFrame = recordedFrames;
            
            Inventory.Instance.TimeOfLastRevive.SetToNow();
            Inventory.Instance.RevivesUsed.Value ++;
            Utils.PlayUI( GlobalReferences.Instance.rewindSound );
            return true;
        }
        
        return false;
        
    }
    
    /// <summary>
    /// Called at every lift. Trace: 9 frames stored with 5 from the older step leaves 4, the
    /// previous step's frames, which previouslyRecordedFrames then records. The new lift's first
    /// frame is then stored.
    /// </summary>
    void RestartRecording(){
        recordedFrames -= previouslyRecordedFrames;
        previouslyRecordedFrames = recordedFrames;
        currentStepFrameIndex = 1;
        RecordFrame();
    }

    public struct CameraState{
        public Vector3 position;
        public Quaternion rotation;
        public float fieldOfView;
        public bool affectCameraLagger;
    }
    
    /// <summary>
    /// Reads camera states backwards from the newest slot. Example: currentCameraFrame 10 and
    /// recordedFrames 8 with playbackwardsFrame 8 reads slot 9, the newest; at playbackwardsFrame 1
    /// it reads slot 2, the oldest of those 8. Utils.Mod wraps the index into the 120-slot ring.
    /// </summary>
    public CameraState GetPlaybackCameraState(){
        int frameToRead = currentCameraFrame - ( recordedFrames - playbackwardsFrame + 1 );
        frameToRead = Utils.Mod( frameToRead, MAX_FRAMES );
        return storedCameraFrames[ frameToRead ];
    }

    /// <summary>
    /// Size of the camera ring buffer. FixedUpdate stops storing frames once recordedFrames + 5
    /// reaches it, which leaves at most 115 frames for a rewind.
    /// </summary>
    const int MAX_FRAMES = 120;

    public CameraState[] storedCameraFrames = new CameraState[ MAX_FRAMES ];
    public int currentCameraFrame;

    /// <summary>
    /// Every body stores its own frame, and the camera pose goes into the ring slot before the
    /// write index advances. The two are written together so a rewind can pair body and camera
    /// frames.
    /// </summary>
    void RecordFrame(){
        foreach( var body in allBodies ){
            body.StoreFrame();
        }
        var state = new CameraState();
        var cameraLagger = Game.Instance.cameraMover;
        state.position = cameraLagger.transform.position;
        state.rotation = cameraLagger.transform.rotation;
        state.fieldOfView = cameraLagger.fieldOfViewSetter.desiredXFieldOfView;
        storedCameraFrames[ currentCameraFrame ] = state;
        // After slot 119 the write index wraps back to 0.
        currentCameraFrame = Utils.Mod( currentCameraFrame + 1, MAX_FRAMES );

        recordedFrames ++;
    }
    
    /// <summary>
    /// The lifted foot may be dropped once its predicted landing is at least 1.5 foot lengths past
    /// where it last touched the ground, or once the legs are overstretched. Example: with
    /// footLength 0.3 the landing must reach 0.45 ahead.
    /// </summary>
    bool canDropFoot {
        get{
            if( Foot.CalculateLanding( currentFoot ).solePos.z >= currentFoot.solePosWhenLastTouchingGround.z + currentFoot.footLength * 1.5f
                || hasStretchedToFar( false ) ){
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// FallOver sets this to 50, and FixedUpdate counts it down while applying post-death forces.
    /// Values below 35 also release a kinematic death foot.
    /// </summary>
    public int accelerateForNextNumberOfFrames;
    /// <summary>
    /// Average of the thigh joint anchors in pelvis-local space, set in SliceCreated; groinPos
    /// converts it to world space.
    /// </summary>
    public Vector3 groinOffset;
    public Vector3 groinWorldOffset;
    
    Vector3 groinVel;

    public float breathingTimer;
    public float dancingTimerOffset;
    public float currentDancingScalar;

    /// <summary>
    /// Set to 15 when any body exceeds speed 250. Each tick then scales every velocity by 0.9,
    /// leaving about 0.9^15 ≈ 0.21 of it after 15 ticks.
    /// </summary>
    int dampenAllVelocitiesForNextNumberOfFrames;

    bool hasPlayedDeathVO;

    const int totalNumberOfFixedFramesToAccelerateFor = 50;

    Vector3 howMuchToDampenPelvis;

    const int minumumFramesOfAirTime = 12;
    
    /// <summary>
    /// Brings the character back after a rewind or auto revive. It clears the death state,
    /// reconnects joints and reapplies body properties, resets the cracks and the feet, makes the
    /// path ahead safe, and leaves hasLiftedCurrentFoot true for the step logic to continue from.
    /// </summary>
    void Resurect()
    {
        currentSpeedMultiplier = 1f;
        
        CharacterTurnTable.Instance.UncorpsifyActiveDeadInstance( this );

        recordedFrames = 0;
        previouslyRecordedFrames = 0;
        deathType = DeathType.NotDead;
        footThatCausedDeath = null;
        m_unscaledTimeOfDeath = 0;
        startedStretchFeedbackAtUnscaledTime = -1;
        playbackwardsFrame = -1;

        foreach (var body in allBodies) {
            body.jointIsConnected = true;
            body.ApplyBodyProperties();
        }

        // Cracks are reset starting at the nearest one behind the back heel, or one further back
        // for a challenge opponent, through to the end of the chain.
        Crack crack = null;
        if( ground != null ){
            crack = ground.ClosestCrackBeforePosition( backFoot.heelPos.z );
            if( isChallengeOpponent && crack != null && crack.prevCrack != null ){
                crack = crack.prevCrack;
            }
        }
        
        for (Crack c = crack; c != null; c = c.nextCrack) {
            c.ResetCrack( true );
        }
        
        foreach (var foot in feet) {
            foot.ResurectFoot();
        }
        
        // The paver before the next crack is marked safe. Without auto revive, the loop then fills
        // the cracks ahead: max-- >= 0 passes for max 2, 1 and 0, so three cracks are filled.
        if( ground != null ){
            crack = ground.ClosestCrackAfterPosition( backFoot.heelPos.z );
            if( crack != null && crack.prev != null ){
                crack.prev.isSafePaver = true;
            }
            var max = 2;
            if( World.Instance.AutoRevive == false )
            {
                for (var c = crack; c != null && max-- >= 0; c = c.nextCrack) {
                    c.crackType = Crack.CrackType.FILLED;
                    c.isSafePaver = true;
                    if( c.obstacle != null ){
                        c.obstacle.Fill();
                    }
                }
            }
        }

        // ResetCurrentStep clears the lift flags, and only then is hasLiftedCurrentFoot forced to
        // true, so this order is required.
        ResetCurrentStep();
        hasLiftedCurrentFoot = true;
    }

    /// <summary>
    /// Handles sounds and footstep effects only. Only the active instance preloads its death
    /// sounds, and it plays the death voice line once per death after the delay, skipping menu
    /// swaps and checkpoints.
    /// </summary>
    public override void Update(){
        if( gameObject == null ){
            return;
        }

        using( var profilerBlock = ProfilerBlock.Start( "PreloadBiPedSounds") )
        {
            if( this == Instance )
            {
                if( desiredHeadSlice != null && hasFallenOver && deathType != DeathType.MenuSwap && deathType != DeathType.ReachedCheckpoint && !hasPlayedDeathVO )
                {
                    RandomSoundCollectionHelper.PreloadNextClip( desiredHeadSlice.deathVO );
                    if( unscaledTimeSinceDeath > movementProperties.delayBeforePlayingDeathVO )
                    {
                        RandomSoundCollectionHelper.PlayNextSound( desiredHeadSlice.deathVO, AudioMixerType.VO, 1f );
                        hasPlayedDeathVO = true;
                    }
                }

                RandomSoundCollectionHelper.PreloadNextClip( properties.crackDeathSounds );
                RandomSoundCollectionHelper.PreloadNextClip( properties.overStepDeathSound );
            }
        }

        using( var profilerBlock = ProfilerBlock.Start( "DrawFootStepEffect" ) )
        {
            // Footstep effects are drawn for every foot, whether alive or dead.
            foreach (var foot in feet) {
                foot.DrawFootStepEffect();
            }
        }
    }

    /// <summary>
    /// True for a real death in an auto-revive world; menu swaps and checkpoint finishes never
    /// auto-revive.
    /// </summary>
    public bool WillAutoRevive
    {
        get{
            if( World.Instance.AutoRevive && 
                hasFallenOver && 
                deathType != DeathType.MenuSwap &&
                deathType != DeathType.ReachedCheckpoint )
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// One simulation tick. The order is: recorded events, revive, position and velocity guards,
    /// lava, damping, then rewind replay or frame storing, then the alive update, panting,
    /// post-death forces, and finally time scale. Each stage reads state written by the stages
    /// before it.
    /// </summary>
    public override void FixedUpdate(){
        if( gameObject == null ){
            return;
        }

        fixedFrameCount ++;

        // Defaults to an entry whose eventId is not Resurect unless the playback loop below finds
        // one.
        var recordedInputEvent = new InputRecording.FloatEventEntry();

        // slightly hacky way of handling events
        if( recordedInput != null && recordedInputPlaybackState.startedReadingFromFixedFrame > 0 ){
            recordedInput.ReadNextEventsForFrame( fixedFrameCount, ref recordedInputPlaybackState );
            // Resurect events are taken out of the unhandled list here so that UpdateAlive's event
            // loop never sees them. The i-- keeps the loop on the entry that shifted into the
            // removed slot.
            for (int i = 0; i < recordedInputPlaybackState.unhandledEventsCount; i++) {
                if( recordedInputPlaybackState.unhandledEvents[i].eventId == RecordedEventId.Resurect ){
                    recordedInputEvent = recordedInputPlaybackState.unhandledEvents[i];
                    recordedInputPlaybackState.unhandledEvents.RemoveAt( i );
                    i--;
                }
            }
        }

        // && binds tighter than ||. A revive happens either for a main player with auto revive
        // more than 60 ticks after death, or whenever a recorded Resurect event was read.
        if( characterType == CharacterType.MainPlayer && WillAutoRevive && fixedFrameCount - m_fixedFrameOfDeath > 60 || recordedInputEvent.eventId == RecordedEventId.Resurect ){
            float averageFootX = 0;

            foreach (var foot in feet) {
                averageFootX += foot.currentBasePosition.x;
            }

            averageFootX = Utils.SafeRatio0( averageFootX, feet.Length );

            // x is the feet's average, y is the same resting height of .0625 used by
            // averageFootPos, and z starts at the front foot.
            var newPosition = new Vector3( averageFootX, .0625f, inFrontFoot.currentBasePosition.z );

            if( recordedInputEvent.eventId == RecordedEventId.Resurect ){
                // use the recorded position
                newPosition.z = recordedInputEvent.value;
            }
            else{
                if( lastCrackSteppedOver != null )
                {
                    // Without a recorded position, z is placed just past the last crack stepped
                    // over plus the start offset.
                    newPosition.z = lastCrackSteppedOver.maxPos + lastCrackSteppedOver.length + Game.startCharacterOffset.z;
                }

                Foot foot = Utils.GetElementOrDefault( feet, 0 );
                if(foot != null)
                {
                    Vector3 footMiddle = (foot.toeAnchor + foot.heelAnchor) * 0.5f;
                    Vector3 footLocalAnchor = foot.bodyContainer.TransformInitialPoint(footMiddle);
                    if( ground != null )
                    {
                        // Shifts z further forward so that a span of one foot length plus 0.1
                        // around the first foot's middle avoids every crack.
                        newPosition.z += ground.MovementNeededToAvoidAnyCracks( newPosition.z + footLocalAnchor.z, foot.footLength + 0.1f );
                    }
                }
            }

            // Stores the chosen z so that a replay of this run reads the same value back through
            // the Resurect event.
            RecordEvent( RecordedEventId.Resurect, newPosition.z );

            RebaseWholeBody( newPosition, Quaternion.identity );

            // After the rebase, each foot's cached pose is synced to its transform and the foot is
            // made kinematic, so the foot code starts from where the body now is.
            foreach (var foot in feet) {
                foot.__currentRotation = foot.transform.rotation;
                foot.__currentBasePosition = foot.transform.position;
                foot.bodyContainer.isKinematic = true;
            }

            if( characterType == CharacterType.MainPlayer ){
                // The main player must release and press again before input counts after a revive.
                needsToLetGoBeforeAllowingInput = true;
            }

            Resurect();
        }

        // floorY is replaced by the sky sphere height. lethalHeight acts only as a switch,
        // enabling the sinking effect when it lies strictly between 0 and 1.
        float floorY = float.MaxValue;
        float lethalHeight = World.Instance.playerFrictionIfBellowGround;
        floorY = Game.Instance.skySphere.position.y;
        bool isInLaval = false;
        bool allBodiesWithinBounds = true;
        // Each valid position is saved as the fallback. A single invalid body triggers a
        // whole-body rebase to the average of the saved positions, with its height at least the
        // lowest saved height and at least .0625.
        foreach (var bodyPart in allBodies) {
            if( Utils.IsValidVector( bodyPart.body.position ) ){
                bodyPart.lastValidPosition = bodyPart.body.position;
            }
            else{
                allBodiesWithinBounds = false;
            }
        }
        if( !allBodiesWithinBounds )
        {
            var averagePos = Vector3.zero;
            var bodyCount = 0;
            var lowest = float.MaxValue;
            foreach (var bodyPart in allBodies) {
                lowest = Mathf.Min( lowest, bodyPart.lastValidPosition.y );
                bodyCount ++;
                averagePos += bodyPart.lastValidPosition;
            }
            averagePos /= bodyCount;
            averagePos.y = Utils.Max( lowest, .0625f );
            RebaseWholeBody( averagePos, Quaternion.identity );
        }
        else
        {
            foreach (var bodyPart in allBodies) {
                var vel = bodyPart.body.velocity;
                // Speeds above 250 are clamped and start 15 ticks of damping for the whole body.
                if( vel.magnitude > 250)
                {
                    dampenAllVelocitiesForNextNumberOfFrames = 15;
                    bodyPart.body.velocity = vel.ClampMagnitude(250);
                }

                if( lethalHeight > 0 && lethalHeight < 1 && Game.Instance.menuState == MenuState.Gameplay )
                {
                    float yPos = float.MaxValue;
                    for (int i = 0; i < bodyPart.colliders.Count; i++) {
                        var collider = bodyPart.colliders[i];
                        yPos = Mathf.Min( collider.bounds.min.y, yPos );
                    }
                    
                    // A body whose collider bottom is below the floor loses 30% of its motion and
                    // gets a small upward push with random jitter each tick, which makes it sink
                    // and bob.
                    if( yPos < floorY )
                    {
                        bodyPart.body.velocity *= 0.7f;
                        bodyPart.body.angularVelocity *= 0.7f;
                        bodyPart.body.AddForce(Vector3.up*2 + UnityEngine.Random.insideUnitSphere*5.5f);
                        isInLaval = true;
                    }
                }
            }
        }
        
        // The sink sound source is created and played once. The field stays set afterwards, so
        // later sinking does not replay the sound.
        if( isInLaval && lavaSinkSoundSource == null ){
            lavaSinkSoundSource = Utils.GetOrCreateComponent<AudioSource>(pelvis.gameObject);
            lavaSinkSoundSource.clip = RandomSoundCollectionHelper.NextSound( GlobalReferences.Instance.lavaSinkSounds );
            lavaSinkSoundSource.outputAudioMixerGroup = MainCamera.s_Instance.GetSourceForType( AudioMixerType.Foley ).outputAudioMixerGroup;
            lavaSinkSoundSource.spatialBlend = 1f; // 3D
            lavaSinkSoundSource.volume = GlobalReferences.Instance.lavaSinkSounds.volume;
            lavaSinkSoundSource.loop = false;
            lavaSinkSoundSource.Play();
            isInLaval = false;
        }

        if( dampenAllVelocitiesForNextNumberOfFrames > 0 )
        {
            foreach (var body in allBodies) {
                body.body.velocity *= 0.9f;
                body.body.angularVelocity *= 0.9f;
            }
            dampenAllVelocitiesForNextNumberOfFrames--;
        }

        // Rewind replay. Example: with playbackwardsFrame 8, eight ticks each restore a frame.
        // Motion is zeroed so physics does not drift between restores, and all bodies stay
        // kinematic until the last tick, when only the feet remain kinematic.
        if( playbackwardsFrame > 0 )
        {
            playbackwardsFrame--;

            bool lastResurrectLoop = playbackwardsFrame <= 0;

            foreach (var body in this.allBodies) {
                body.RestoreFrame();

                body.body.velocity = Vector3.zero;
                body.body.angularVelocity = Vector3.zero;

                bool isFoot = body.foot != null;
                body.isKinematic = (!lastResurrectLoop) || isFoot;
            }

            // The last restore revives both this character and the game.
            if( lastResurrectLoop ){
                Resurect();
                Game.Instance.Resurect();
            }
        }
        // we have a narrow window of time bewteen not being able to hide the step, but yet the camera ISNT stable to record frames
        else if( recordedFrames + 5 < MAX_FRAMES && isFootInTheAir )
        {
            // Stores one frame every 4 ticks while a foot is airborne. RestartRecording sets the
            // index to 1, so the next frame is stored 3 ticks after the lift.
            if( currentStepFrameIndex % 4 == 0 )
            {
                RecordFrame();
            }
            currentStepFrameIndex ++;
        }

        // UpdateAlive is skipped once fallen, so no input, stepping or posture forces apply to a
        // corpse.
        if( hasFallenOver == false )
        {
            using( var profilerBlock = ProfilerBlock.Start( "UpdateAliveBiPed" ) )
            {
                UpdateAlive();
            }
        }

        if( desiredHeadSlice != null )
        {
            // Panting restarts when feet[0] is airborne and the soles are more than .7 apart; the
            // "Pant" mesh then shows for 0.25 seconds.
            if( feet[0].isAttachedToGround == false && differenceBetweenSoles > .7f && !hasFallenOver ){
                pantingTimer = 0;
            }
            pantingTimer += Time.deltaTime;
            desiredHeadSlice.SetHeadMesh( pantingTimer > .25f ? "Normal" : "Pant" );
        }
        
        // Post-death motion. FallOver always sets footThatCausedDeath, so it is non-null in this
        // block.
        if( hasFallenOver )
        {
            if( footThatCausedDeath.footBody.isKinematic )
            {
                // A kinematic death foot turns over the first 0.8 unscaled seconds from its
                // rotation at death toward its default rotation. A stretch death adds an 85 degree
                // tilt and a 20 degree roll away from the centre line, plus a drift that decays by
                // 0.92 per tick and falls under gravity 50.
                var desiredRotation = footThatCausedDeath.defaultRotation;
                if( deathType == DeathType.Stretch ){
                    desiredRotation *= Quaternion.AngleAxis( -85, Vector3.right );
                    var stretchPower = 20;
                    desiredRotation *= Quaternion.AngleAxis( stretchPower * Mathf.Sign( footThatCausedDeath.currentBasePosition.x), Vector3.forward );

                    footThatCausedDeath.currentBasePosition += footThatCausedDeath.currentVelocity * Time.deltaTime;
                    footThatCausedDeath.currentVelocity *= 0.92f;
                    footThatCausedDeath.currentVelocity.y -= 50 * Time.deltaTime;
                }
                var newRotation = Quaternion.Slerp( footThatCausedDeath.rotationAtDeath, desiredRotation, Mathf.InverseLerp( 0, 0.8f, unscaledTimeSinceDeath ) );
                footThatCausedDeath.ChangeRotationButKeepAnchoredToGround( newRotation );

                // After 15 of the 50 acceleration ticks, the foot is handed to physics.
                if( accelerateForNextNumberOfFrames < 35 )
                {
                    footThatCausedDeath.bodyContainer.isKinematic = false;
                }
            }

            // Once the death slowdown ends, the foot is freed and the mass scale of 30 from a
            // crack death is undone. An explosive crack ends the acceleration at once.
            if( !Game.Instance.isDoingDeathSlowdown )
            {
                footThatCausedDeath.bodyContainer.isKinematic = false;
                footThatCausedDeath.bodyContainer.massScale = 1;

                if( killedByCrack != null && killedByCrack.crackType == Crack.CrackType.EXPLOSIVE){
                    accelerateForNextNumberOfFrames = 0;
                }
            }

            // Each tick blend is the remaining share of 50. Example: at 49 left, blend is 0.98,
            // amount = 1.1^0.98 ≈ 1.098, and amountOfForceToKeep ≈ 1.038.
            if( accelerateForNextNumberOfFrames > 0 )
            {
                --accelerateForNextNumberOfFrames;
                var blend = (accelerateForNextNumberOfFrames / ((float)totalNumberOfFixedFramesToAccelerateFor));
                var amount = Mathf.Pow( 1.1f, blend );
                var rotationAmount = Mathf.Pow( 1.1f, blend );

                // Forward and downward velocity grow only by this smaller factor, so bodies mostly
                // fly sideways and up; bodies above height 1.5 have their upward speed damped
                // instead.
                var amountOfForceToKeep = Mathf.Pow( amount, 0.4f );

                // A heavy death foot, mass scale 30 from a crack or 5 from a stretch, is slowed
                // each tick so it does not carry the body.
                if( footThatCausedDeath != null && footThatCausedDeath.bodyContainer.massScale > 2 ){
                    footThatCausedDeath.footBody.velocity *= 0.8f;
                    footThatCausedDeath.footBody.angularVelocity *= 0.8f;
                }

                foreach (var body in allBodies) {
                    if( body.afterDeathAccelerationDirection.magnitude > 0 ){
                        body.body.AddForceAtPosition( body.afterDeathAccelerationDirection * blend, GetHandPosForForearm( body ), ForceMode.Acceleration );
                    }

                    if( body.CanAccelerateAfterDeath )
                    {
                        var vel = body.body.velocity;
                        var newVel = vel * amount;
                        if( newVel.z > 0 ){
                            newVel.z = vel.z * amountOfForceToKeep;
                        }
                        if( newVel.y < 0 ){
                            newVel.y = vel.y * amountOfForceToKeep;
                        }
                        else if( body.centerOfMassPos.y > 1.5f ){
                            newVel.y = vel.y * 0.95f;
                        }
                        body.body.velocity = newVel;
                        body.body.angularVelocity *= rotationAmount;
                        body.body.AddForce( UnityEngine.Random.onUnitSphere * 60 );
                    }
                }
            }
        }

        // Reapplied every tick because GiveUpLiftingCurrentFoot and other code change
        // Time.timeScale.
        Time.timeScale = Game.Instance.desiredTimeScale;
    }
    
    /// <summary>
    /// Updates the burn time on every hit, but attaches flame effects only once per BiPed. Each
    /// body then gets an effect with a 17.5% chance, so some hits show none.
    /// </summary>
    public void HitByFlames(){
        m_lastBurnedAtTime = Time.time;
        
        if( !hasAttachedBurnedFX )
        {
            hasAttachedBurnedFX = true;
            // burned effects are unique per body...
            
            foreach( var body in allBodies )
            {
                var chanceForEffectOnBody = 0.175f;
                if( UnityEngine.Random.value < chanceForEffectOnBody )
                {
                    Instantiate( GlobalReferences.Instance.lavaBurnedPlayerPfx, body.transform, false );
                }
            }
        }
    }

    /// <summary>
    /// deathCheck chooses between the lethal test and the soft limit used to stop input. In a world
    /// with no overstretch death, the lethal test is always false and the soft test uses the
    /// world's maxStretchLength.
    /// </summary>
    public bool hasStretchedToFar( bool deathCheck ){
        var stretchMax = movementProperties.fullySpreadLength;
        if( World.Instance.noOverStretchDeath )
        {
            if( deathCheck )
            {
                return false;
            }
            else
            {
                stretchMax = World.Instance.maxStretchLength;
            }
        }

        // Only an active lift counts: chasers stay counted even after giving up, other characters
        // stop counting once they give up.
        if( hasLiftedCurrentFoot && ( !hasGivenUpLiftingCurrentFoot || isChaser ) )
        {
            // The threshold sits just under the full length. Example: averageLegLength 1 and
            // stretchMax 2.5 trip at a spread of 2.499.
            float footSpreadLength = averageLegLength * ( stretchMax - .001f );
            if( differenceBetweenSoles >= footSpreadLength ){
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ticks since the current lift, or -1 when no lift is in progress; the arm swing ramps up on
    /// this value.
    /// </summary>
    int fixedFramesSinceCurrentFootWasLifted{
        get{
            if( startedLiftingCurrentFootAtFixedFrame >= 0 )
            {
                return fixedFrameCount - startedLiftingCurrentFootAtFixedFrame;
            }
            return -1;
        }
    }

    /// <summary>
    /// Takes the mesh bounds centre moved to the minimum z end of the forearm and returns it in
    /// world space. Post-death arm forces are applied at this point.
    /// </summary>
    static Vector3 GetHandPosForForearm( CharacterRigidbody forearmContainer )
    {
        var centerPos = forearmContainer.sharedMesh.bounds.center;
        centerPos.z = forearmContainer.sharedMesh.bounds.min.z;
        return forearmContainer.transform.TransformPoint( centerPos );
    }

    /// <summary>
    /// Only the main player records, and only once stepping has started and a recording exists.
    /// </summary>
    public bool ShouldRecordInput{
        get{
            return hasStartedStepping && recordedInput != null && characterType == CharacterType.MainPlayer;
        }
    }

    public void RecordEvent( int eventId, float value ){
        if( ShouldRecordInput )
        {
            recordedInput.AddEvent( fixedFrameCount, eventId, value );
        }
    }

    /// <summary>
    /// Runs once per life. For the main player it starts a fresh input recording and resets the
    /// score. It frees every non-foot body to physics and drops an airborne next foot, so the first
    /// step starts from a planted foot.
    /// </summary>
    public void StartStepping(){

        if( hasStartedStepping == false )
        {
            if( characterType == CharacterType.MainPlayer )
            {
                recordedInput = new InputRecording();
                Score.Instance.ResetScore();
                Game.Instance.GameStarted();
            }
            
            foreach (var body in allBodies) {
                if( body.IsFoot == false ){
                    body.isKinematic = false;
                }
            }
            
            startedSteppingAtUnscaledTime = Game.unscaledTime;
            startedSteppingOnFixedFrame = fixedFrameCount;
            if( nextFoot.isAttachedToGround == false )
            {
                nextFoot.needsToTouchGround = true;
            }
            hasStartedStepping = true;
        }
    }

    public float unscaledTimeSinceStartedStepping{
        get{
            if( HasStartedStepping ){
                return Game.unscaledTime - startedSteppingAtUnscaledTime;
            }
            return 0;
        }
    }

    public int fixedFramesSinceStartedStepping{
        get{
            if( HasStartedStepping ){
                return fixedFrameCount - startedSteppingOnFixedFrame;
            }
            return 0;
        }
    }
    
    public float totalTimeAliveStepping{
        get{
            return totalFramedAliveStepping * Time.fixedDeltaTime;
        }
    }
    /// <summary>
    /// Ticks since stepping began, minus the dead ticks unless an auto revive is pending, clamped
    /// to at least 0. Example: started 300 ticks ago and died 100 ago gives 200.
    /// </summary>
    public int totalFramedAliveStepping{
        get{
            int res = 0;
            if( HasStartedStepping )
            {
                res = fixedFramesSinceStartedStepping;
                if( hasFallenOver && !WillAutoRevive )
                {
                    res -= fixedFramesSinceDeath;
                }
            }
            return Utils.Max( res, 0 );
        }
    }

    /// <summary>
    /// Set to force a release before input counts again; any tick without input clears it.
    /// </summary>
    bool needsToLetGoBeforeAllowingInput;

    /// <summary>
    /// Computed from the pelvis transform on each access, so it follows the pelvis as it moves.
    /// </summary>
    public Vector3 groinPos{
        get{
            return pelvis.transform.TransformPoint( this.groinOffset );
        }
    }

    public Vector3 headCenter{
        get{
            if( head != null ){
                return head.centerOfMassPos;
            }
            return Vector3.zero;
        }
    }

    public Vector3 bellyCenter{
        get{
            var pos = Vector3.zero;
            if( belly != null ){
                pos = belly.centerOfMassPos;
                // An invalid centre of mass falls back to zero rather than being passed on.
                if( !Utils.IsValidVector( pos ) ){
                    pos = Vector3.zero;
                }
            }
            return pos;
        }
    }
    public Vector3 pelvisCenter{
        get{
            if( pelvis != null ){
                return pelvis.centerOfMassPos;
            }
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Extends the silence window but never shortens it. Example: a window ending at 5 with now at
    /// 4 and 0.5 seconds stays at 5.
    /// </summary>
    public void DontPlayImpactSoundsForUnscaledTime( float seconds ){
        dontPlayImpactSoundUntilAfterUnscaledTime = Mathf.Max( dontPlayImpactSoundUntilAfterUnscaledTime, Game.unscaledTime + seconds );
    }

    /// <summary>
    /// Builds the feet from bodies named "Foot" and averages the groin from bodies named "Thigh".
    /// It then measures the leg lengths and gives the pelvis a small backward impulse.
    /// </summary>
    protected override void SliceCreated ()
    {
        var thighCount = 0;

        groinOffset = Vector3.zero;

        breathingTimer = UnityEngine.Random.value * 100;
        dancingTimerOffset = UnityEngine.Random.value;

        foreach (var body in bodies) {
            if( body.name.StartsWith( "Foot") )
            {
                var foot = new Foot();
                var mesh = body.sharedMesh;
                // Toe and heel anchors are read from the foot mesh bounds: toe at minimum y, heel
                // at maximum y, both at minimum z. footLength is the y size, so the foot mesh's y
                // axis runs along the foot.
                foot.toeAnchor = new Vector3( 0, mesh.bounds.min.y, mesh.bounds.min.z );
                foot.heelAnchor = new Vector3( 0, mesh.bounds.max.y, mesh.bounds.min.z );
                foot.footLength = mesh.bounds.size.y;
                foot.bodyContainer = body;
                foot.biPed = this;
                // Feet begin kinematic with collisions off; the foot code moves them directly.
                body.body.isKinematic = true;
                body.body.detectCollisions = false;
                body.foot = foot;
                feet = feet.Append( foot );
            }
            if( body.name.StartsWith( "Thigh") )
            {
                thighCount ++;
                groinOffset += body.parentAnchorLocalPosition;
            }
        }

        // Divides the summed thigh anchors to get their average.
        groinOffset *= 1f/thighCount;
        // Offset from the groin to the pelvis origin at creation time.
        groinWorldOffset = pelvis.transform.position - groinPos;

        // Sums the groin-to-ankle distance of every foot, and initialises each foot after its
        // distance is measured.
        totalLegLength = 0f;
        foreach (var foot in feet) {
            totalLegLength += ( groinPos - foot.anklePos ).magnitude;
            foot.Initialize();
        }

        if( feet.Length > 0 ){
            averageLegLength = totalLegLength / feet.Length;
        }

        // Moves the pelvis to where it already is, and then applies a backward impulse of 10.
        pelvis.body.MovePosition( pelvis.body.position );
        pelvis.body.AddForce(Vector3.back*10,ForceMode.Impulse);
    }

    /// <summary>
    /// The body named "Pelvis" becomes the point where child slices connect.
    /// </summary>
    public override void NewBodyAdded (CharacterRigidbody body)
    {
        if( body.name == "Pelvis" ){
            this.connectChildrenWithBody = body;
        }
    }
    
    /// <summary>
    /// Turns the torque vector between current and target rotation into a relative acceleration
    /// torque. The vector is scaled per axis first, so an axis scaled by 0 is never corrected.
    /// </summary>
    public static void FaceRotation( Rigidbody body, Quaternion rotation, float amount = 1f, Vector3? _axisScale = null ){
        var radians = Utils.TorqueVectorFromToRotation( body.rotation, rotation );
        var axisScale = _axisScale ?? Vector3.one;
        radians = Vector3.Scale( axisScale, radians );
        body.AddRelativeTorque( radians * amount, ForceMode.Acceleration );
    }
    
    /// <summary>
    /// The target is the slice's base rotation times the body's initial rotation. The optional
    /// offset is applied on the left, so it turns the target in world space. A null body is
    /// ignored.
    /// </summary>
    public static void FaceForward( CharacterRigidbody characterBody, float amount = 1f, Vector3? _axisScale = null, Quaternion? _rotationOffset = null ){
        if( characterBody != null ){
            float bodyUpForce = 1;
            var desiredRotation = characterBody.parentSlice.currentBaseRotation * characterBody.initialRotation;
            FaceRotation( characterBody.body, (_rotationOffset ?? Quaternion.identity) * desiredRotation, bodyUpForce*amount, _axisScale );
        }
    }
    
    /// <summary>
    /// Rebases the legs, then the body and head slices if present, so the whole character moves as
    /// one.
    /// </summary>
    public void RebaseWholeBody( Vector3 basePos, Quaternion baseRot )
    {
        this.Rebase( basePos, baseRot );
        if( desiredBodySlice != null )
        {
            desiredBodySlice.Rebase( basePos, baseRot );
        }
        if( desiredHeadSlice != null )
        {
            desiredHeadSlice.Rebase( basePos, baseRot );
        }
    }
    
    /// <summary>
    /// Moves the legs, then the body and head slices if present, by the same amount.
    /// </summary>
    public void MoveWholeBody( Vector3 amount )
    {
        this.Move( amount );
        if( desiredBodySlice != null )
        {
            desiredBodySlice.Move( amount );
        }
        if( desiredHeadSlice != null )
        {
            desiredHeadSlice.Move( amount );
        }
    }

    /// <summary>
    /// Web cracks make the main player's foot stick rather than die; every other case tries a crack
    /// death.
    /// </summary>
    public void FootTouchedCrack( Foot foot, Crack crack )
    {
        if( crack.crackType == Crack.CrackType.WEB && characterType == CharacterType.MainPlayer )
        {
            if( !foot.IsStuckToGround )
            {
                foot.StickToGround( crack, 33 );
            }
        }
        else if( FallOver( DeathType.Crack, foot ) )
        {
            // Effects and state changes happen only when FallOver accepted the death. The crack's
            // stepCount is set to -1, and the foot is frozen with a large mass scale for the death
            // sequence.
            if( crackDeathEffectPrefab != null )
            {
                var effect = Instantiate( crackDeathEffectPrefab, crack.centerOfCrackHole, Quaternion.identity );
            }
            if( deathType == DeathType.Crack ){
                var ring = Instantiate( GlobalReferences.Instance.crackStepRingEffect );
                ring.transform.position = foot.solePos;
            }
            killedByCrack = crack;
            crack.stepCount = -1;
            foot.bodyContainer.isKinematic = true;
            foot.bodyContainer.massScale = 30; // some big mass for sequences!
        }
    }

    /// <summary>
    /// Same pattern as a crack death but with the Ice type; the foot is left non-kinematic, so
    /// FallOver's ice launch can move it.
    /// </summary>
    public void FootTouchDangerPaver( Foot foot, Crack crack )
    {
        if( FallOver( DeathType.Ice, foot ) )
        {
            if( crackDeathEffectPrefab != null ){
                var effect = Instantiate( crackDeathEffectPrefab, crack.centerOfCrackHole, Quaternion.identity );
            }
            var ring = Instantiate( GlobalReferences.Instance.crackStepRingEffect );
            ring.transform.position = foot.solePos;
            killedByCrack = crack;
            crack.stepCount = -1;
        }
    }

    /// <summary>
    /// True if the transform belongs to the legs, body or head slice.
    /// </summary>
    public bool IsTransformPartMe( Transform transform ){
        return CharacterSlice.IsTransformPartOfSlice( transform, this ) ||
            CharacterSlice.IsTransformPartOfSlice( transform, desiredBodySlice ) ||
            CharacterSlice.IsTransformPartOfSlice( transform, desiredHeadSlice );
    }

    /// <summary>
    /// Only the legs slice counts for car deaths; hits on the body or head slices do not kill.
    /// </summary>
    public bool ShouldCharacterDieIfColliderIsHitByCar( Collider collider ){
        return CharacterSlice.IsTransformPartOfSlice( collider.transform, this );
    }

    static public Vector3 InstancePos{
        get{
            if( Instance != null ){
                return Instance.averageFootPos;
            }
            return Vector3.zero;
        }
    }
    
    /// <summary>
    /// A dead instance kept as a corpse takes priority over the turn table's selected legs.
    /// </summary>
    static public BiPed Instance
    {
        get{
            if( ActiveDeadInstance != null )
            {
                return ActiveDeadInstance;
            }
            if( CharacterTurnTable.Instance != null )
            {
                return CharacterTurnTable.Instance.GetSelectedSlice( CharacterSlice.Type.Legs ) as BiPed;
            }
            return null;
        }
    }

    /// <summary>
    /// Destroys the forced body and head slices first, then the legs, and clears the reference so
    /// Instance falls back to the turn table.
    /// </summary>
    static public void DestroyActiveDeadInstance(){
        if( ActiveDeadInstance != null ){
            if( ActiveDeadInstance.forcedBodySlice != null ){
                ActiveDeadInstance.forcedBodySlice.Destroy();
            }
            if( ActiveDeadInstance.forcedHeadSlice != null ){
                ActiveDeadInstance.forcedHeadSlice.Destroy();
            }

            ActiveDeadInstance.Destroy();
            ActiveDeadInstance = null;
        }
    }
    /// <summary>
    /// Updates the forced body and head slices before the legs of the dead instance.
    /// </summary>
    static public void UpdateActiveDeadInstance(){
        if( ActiveDeadInstance != null ){
            if( ActiveDeadInstance.forcedBodySlice != null ){
                ActiveDeadInstance.forcedBodySlice.Update();
            }
            if( ActiveDeadInstance.forcedHeadSlice != null ){
                ActiveDeadInstance.forcedHeadSlice.Update();
            }
            ActiveDeadInstance.Update();
        }
    }
    /// <summary>
    /// Same order as UpdateActiveDeadInstance, but refreshing body properties instead.
    /// </summary>
    static public void UpdateActiveDeadInstanceBodyProperties(){
        if( ActiveDeadInstance != null ){
            if( ActiveDeadInstance.forcedBodySlice != null ){
                ActiveDeadInstance.forcedBodySlice.UpdateBodyProperties();
            }
            if( ActiveDeadInstance.forcedHeadSlice != null ){
                ActiveDeadInstance.forcedHeadSlice.UpdateBodyProperties();
            }
            ActiveDeadInstance.UpdateBodyProperties();
        }
    }

    /// <summary>
    /// -1 until first set; the getter then falls back to the distance of the spawn offset.
    /// </summary>
    int _currentDistanceReached = -1;

    public int CurrentDistanceReached{
        get{
            if( _currentDistanceReached >= 0 ){
                return _currentDistanceReached;
            }else{
                return Game.Instance.GetDistanceForWorldPosition( Game.Instance.characterSpawnOffsetInChunk + 0.5f );
            }
        }
        // Keeps only the highest value. For the main player it also raises the inventory and
        // mission distances.
        set{
            _currentDistanceReached = Utils.Max( _currentDistanceReached, value );

            if( characterType == CharacterType.MainPlayer ){
                Inventory.Instance.DistanceReached.SetMax( value );
                World.Instance.MissionDistance.SetMax( value );
            }
        }
    }

    public Vector3 averageFootPos
    {
        get{
            var averageFootPos = Vector3.zero;

            // A fallen character reports only the pelvis z, with x and y left at zero.
            if( hasFallenOver && pelvis != null && pelvis.transform != null ){
                averageFootPos.z = pelvis.transform.position.z;
            }
            else if( feet != null && feet.Length > 0 ){
                foreach (var foot in feet) {
                    var pos = foot.transform.position;
                    pos.y = .0625f;
                    pos.x = 0;
                    averageFootPos += pos;
                }

                // x is zeroed per foot, so the result lies on the centre line at the resting
                // height .0625.
                averageFootPos /= feet.Length;
            }
            
            if( !Utils.IsValidVector( averageFootPos ) ){
                averageFootPos = Vector3.zero;
            }
            return averageFootPos;
        }
    }

    public bool HasFeet{
        get{
            return feet != null && feet.Length > 0;
        }
    }

    /// <summary>
    /// The first airborne foot flagged as likely to land on a crack, or null. endangeredFoot falls
    /// back to the front foot in that case.
    /// </summary>
    public Foot footThatIsLikelyToStepOnACrack{
        get{
            foreach (var foot in this.feet) {
                if( foot.isLikelyToLandOnCrack && !foot.isAttachedToGround ){
                    return foot;
                }
            }
            return null; // means we can wait to see
        }
    }

    public Foot endangeredFoot{
        get{
            var endangeredFoot = this.footThatIsLikelyToStepOnACrack;
            if( endangeredFoot == null ){
                endangeredFoot = this.inFrontFoot;
            }

            return endangeredFoot;
        }
    }

    /// <summary>
    /// The foot whose tip is furthest forward. The comparison is strict, so on a tie the earlier
    /// foot in the array is kept.
    /// </summary>
    public Foot inFrontFoot{
        get{
            Foot foot = null;

            foreach (var currentFoot in this.feet) {
                if( foot == null || currentFoot.tippyToePos.z > foot.tippyToePos.z ){
                    foot = currentFoot;
                }
            }

            return foot;
        }
    }

    /// <summary>
    /// The foot whose tip is furthest back, with ties going to the earlier foot as well.
    /// </summary>
    public Foot backFoot{
        get{
            Foot foot = null;
            foreach (var currentFoot in this.feet) {
                if( foot == null || currentFoot.tippyToePos.z < foot.tippyToePos.z ){
                    foot = currentFoot;
                }
            }
            return foot;
        }
    }

    /// <summary>
    /// Parity of currentFootIndex picks feet[0] or feet[1]. nextFoot below takes the wrapped
    /// element after it, which with two feet is the other foot.
    /// </summary>
    public Foot currentFoot{
        get{
            if( HasFeet )
            {
                return feet[ Utils.Mod( currentFootIndex, 2 ) ];
            }
            return null;
        }
    }

    public Foot nextFoot{
        get{
            if( HasFeet ){
                return feet.GetWrappedElementOrDefault( currentFootIndex + 1 );
            }
            return null;
        }
    }

    /// <summary>
    /// Positive when the current foot is ahead. Example: a current sole at z 3.2 and a next sole at
    /// 2.0 give 1.2.
    /// </summary>
    public float differenceBetweenSoles{
        get{
            if( HasFeet == false ){
                return 0;
            }
            return currentFoot.solePos.z - nextFoot.solePos.z;
        }
    }

    /// <summary>
    /// True if any foot is off the ground. New steps only begin when this is false.
    /// </summary>
    public bool isFootInTheAir{ // not grounded
        get{
            foreach (var foot in feet) {
                if( foot.isAttachedToGround == false ){
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// An airborne current foot is told to fall. Time scale is restored, and FixedUpdate reapplies
    /// it each tick anyway.
    /// </summary>
    void GiveUpLiftingCurrentFoot(){
        if( currentFoot.isAttachedToGround == false ){
            currentFoot.needsToTouchGround = true;
        }
        Time.timeScale = Game.Instance.desiredTimeScale;
    }
    
    /// <summary>
    /// Clears every per-step flag so the next lift starts fresh.
    /// </summary>
    void ResetCurrentStep(){
        slidOverCrack = false;
        hasLiftedCurrentFoot = false;
        hasGivenUpLiftingCurrentFoot = false;
        startedLiftingCurrentFootAtFixedFrame = -1;
    }

    /// <summary>
    /// Scales the posture forces. The end of UpdateAlive raises it in the air and eases it toward a
    /// spread-based target on the ground.
    /// </summary>
    public float legStrength = 1f;

    public bool hasFallenOver
    {
        get{
            return deathType != DeathType.NotDead;
        }
    }

    /// <summary>
    /// Walks back through the chain of cracks sharing the last crack's combo index. It sets each
    /// crack's lose time to the earlier of its current value and a staggered time, so the chain
    /// breaks in a cascade from the newest crack.
    /// </summary>
    public void LoseCombo(){
        // the problem here is that we will jump to multiple cracks
        var crack = lastCrackSteppedOver;
        float timeOffset = Time.time;

        if( crack != null )
        {
            var comboIndex = crack.comboIndexOnStep;
            float handicap = 0.1f;
            int stepsBack = 0;
            // Trace: the first crack gets T, the next T+0.1, then T+0.175, then T+0.23125. After
            // the first gap, each gap is 0.75 of the one before.
            while( true )
            {
                if( crack.loseComboAtTime <= 0 ){
                    crack.loseComboAtTime = timeOffset;
                }
                else{
                    crack.loseComboAtTime = Mathf.Min( crack.loseComboAtTime, timeOffset );
                }

                if( crack.prevCrack == null || crack.prevCrack.comboIndexOnStep != comboIndex )
                {
                    break;
                }

                crack = crack.prevCrack;
                if( stepsBack > 0 ){
                    handicap *= .75f;
                }

                timeOffset += handicap;
                stepsBack += 1;
            }
        }

        // In speedup combos, losing the combo also drops the speed bonus.
        if( World.Instance.comboType == World.ComboType.SPEEDUP ){
            currentSpeedMultiplier = 1f;
        }
    }

    /// <summary>
    /// Turns input into stepping for a live character, then applies posture forces. It runs in this
    /// order: input source, input gating, lift give-up rules, replay sync, new lift, combo timeout,
    /// foot movement, foot updates, checkpoint and stretch deaths, replay events, posture forces,
    /// leg strength.
    /// </summary>
    void UpdateAlive(){
        bool shouldAutoStepForTest = false;
        bool actualMouseDown = false;

        var game = Game.Instance;

        // Chasers auto-press once the player has started stepping.
        if( isChaser ){
            actualMouseDown = Game.Instance.HasPlayerStartedStepping && game.IsInGameplay && autoInputHeld;
        }
        else if( isChallengeOpponent ){
            // A challenge opponent starts its playback on its first alive tick and reads held
            // input from the recording.
            if( recordedInput != null )
            {
                if( recordedInputPlaybackState.startedReadingFromFixedFrame == 0 ){
                    recordedInputPlaybackState.startedReadingFromFixedFrame = fixedFrameCount;
                }
            }
            if( recordedInput != null && recordedInputPlaybackState.startedReadingFromFixedFrame > 0 ){
                actualMouseDown = recordedInput.ReadFrame( fixedFrameCount, ref recordedInputPlaybackState );
            }
        }
        else{
            // Human input only drives the active instance.
            actualMouseDown = (game.IsInputHeld && this == Instance);
        }

        // Releasing clears the lock; holding while locked or outside gameplay is ignored.
        if( !actualMouseDown ){
            needsToLetGoBeforeAllowingInput = false;
        }
        else if( needsToLetGoBeforeAllowingInput || !game.IsInGameplay ){
            actualMouseDown = false;
        }

        // In countdown games the main player starts stepping automatically 1.5 unscaled seconds
        // after a reset. Until then all input is ignored, and the tick that starts stepping also
        // drops input.
        if( characterType == CharacterType.MainPlayer ){
            bool shouldShowTimeLabel = Game.Instance.ShouldShowCountDownTimerThisGame && Game.Instance.IsInGameplay;
            if( shouldShowTimeLabel ){
                if( Game.Instance.unscaledTimeSinceReset > 1.5f )
                {
                    if( !hasStartedStepping ){
                        StartStepping();
                        actualMouseDown = false;
                        needsToLetGoBeforeAllowingInput = false;
                    }
                }else{
                    actualMouseDown = false;
                }
            }
        }

        // For the main player, input is refused and locked within 0.2 seconds of a reset, while
        // overstretched with the front foot lifted, or while waiting for an auto revive. The first
        // accepted press starts stepping.
        if( actualMouseDown )
        {
            if( characterType == CharacterType.MainPlayer && Game.Instance.unscaledTimeSinceReset < 0.2f )
            {
                needsToLetGoBeforeAllowingInput = true;
                actualMouseDown = false;
            }
            else if( hasStretchedToFar( false ) && currentFoot != backFoot && characterType == CharacterType.MainPlayer )
            {
                needsToLetGoBeforeAllowingInput = true;
                actualMouseDown = false;
            }
            else if( characterType == CharacterType.MainPlayer && WillAutoRevive && ground != null )
            {
                needsToLetGoBeforeAllowingInput = true;
                actualMouseDown = false;
            }
            else if( !hasStartedStepping )
            {
                StartStepping();
                hasStartedStepping = true;
            }
        }

        // The main player's held state and score are recorded every tick once stepping starts.
        if( hasStartedStepping && recordedInput != null && characterType == CharacterType.MainPlayer)
        {
            recordedInput.AddFrame( fixedFrameCount, actualMouseDown, Score.Instance.score );
        }
        
        // A press asks for a new step unless the legs are overstretched with the front foot
        // lifted; chasers always ask.
        if( actualMouseDown )
        {
            hasHasInputDown = true;
            if( isChaser || !hasStretchedToFar( false ) || currentFoot == backFoot )
            {
                shouldAutoStepForTest = true;
            }
        }
        // Only the active main player may step.
        if( this != Instance && characterType == CharacterType.MainPlayer ){
            shouldAutoStepForTest = false;
        }

        // During a lift no new step starts. A release, or overstretching with the front foot,
        // gives up the lift; after sliding over a crack this is allowed only for chasers or in
        // invincible mode.
        if( hasLiftedCurrentFoot && !hasGivenUpLiftingCurrentFoot ){
            shouldAutoStepForTest = false;
        
            bool slideEnabled = DebugOptions.Invincible || isChaser /* never slide */;
            if( !slidOverCrack || slideEnabled )
            {
                if( !actualMouseDown || (hasStretchedToFar( false ) && currentFoot != backFoot ) )
                {
                    hasGivenUpLiftingCurrentFoot = true;
                }
            }

            // A given-up foot only drops once canDropFoot allows it, so a barely lifted foot keeps
            // moving until it is clear of where it left.
            if( hasGivenUpLiftingCurrentFoot )
            {
                if( canDropFoot )
                {
                    GiveUpLiftingCurrentFoot();
                }
            }
            else if( !currentFoot.needsToTouchGround ) // if we've picked up the foot back up, then dont let it fall, because its still close
            {
                // Example: averageLegLength 1 and a max of 2 drop the foot once its predicted
                // landing is more than 2 ahead of the other sole.
                if( Foot.CalculateLanding( currentFoot ).solePos.z >
                    nextFoot.solePos.z + averageLegLength * movementProperties.maxGroundedDistanceBetweenFeet )
                {
                    GiveUpLiftingCurrentFoot();
                }
            }
        }

        // During replay of a recording with footsteps, stepping is held back while the playback's
        // step index has not passed currentFootIndex. The planted foot is also nudged toward the
        // recorded sole position.
        if( hasHasInputDown )
        {
            if( recordedInput != null && recordedInput.footSteps.Count > 0 && recordedInputPlaybackState.startedReadingFromFixedFrame > 0 )
            {
                int wantedFootIndex = currentFootIndex;
                if( hasStoppedLiftingCurrentFoot ){
                    wantedFootIndex++;
                }
                if( currentFootIndex > 0 && recordedInputPlaybackState.currentFootstepIndex <= currentFootIndex ){
                    shouldAutoStepForTest = false;
                }

                // Only gaps between 0.0001 and 0.5 are corrected, each by 10% per tick. Example: a
                // gap of 0.2 moves the foot 0.02.
                var entryToSyncTo = recordedInput.footSteps.GetElementOrDefault( wantedFootIndex );
                if( entryToSyncTo.frame > 0 && wantedFootIndex > 0 ){
                    var footToSyncTo = feet.GetWrappedElementOrDefault( wantedFootIndex );
                    if( footToSyncTo.isAttachedToGround ){
                        var diff = entryToSyncTo.value - footToSyncTo.solePos.z;
                        if( Utils.Abs( diff ) > 0.0001f ){
                            if( Utils.Abs( diff ) < 0.5f ){
                                footToSyncTo.currentBasePosition += Vector3.forward * diff * 0.1f;
                            }
                        }
                    }
                }
            }

            // A new lift needs both feet grounded. A finished step first advances the index to the
            // other foot.
            if( shouldAutoStepForTest && isFootInTheAir == false ){
                if( hasStoppedLiftingCurrentFoot ){
                    currentFootIndex ++;
                    ResetCurrentStep();
                }
                if( !hasLiftedCurrentFoot ){
                    // this is to handle where we are on low friction surfaces (because we dont reset the current foot back to its default)
                    bool canStartNewStep = true;
                    // A foot stuck to a web may fail to unstick. The further the foot is behind
                    // the groin, up to 0.5, the lower the unstick threshold, which goes from 0.2
                    // to 0.1.
                    if( currentFoot.IsStuckToGround )
                    {
                        var totalForwardMovedSinceLastStep = currentFoot.currentBasePosition.z - groinPos.z;
                        var ratio = Mathf.InverseLerp( 0, -0.5f, totalForwardMovedSinceLastStep );
                        if( !currentFoot.CanUnstick( Mathf.Lerp( 0.2f, 0.1f, ratio ) ) )
                        {
                            // While still stuck, the foot tilts toward up to 70 degrees as its
                            // stuck percentage falls from 1 to between 0.5 and 0.8, and no lift
                            // starts.
                            var farmostReachedFootAngle = Quaternion.Slerp( Quaternion.identity, Quaternion.AngleAxis( -70, Vector3.left ), ratio );
                            var farmostStuckPercentageForLifting = Mathf.Lerp( 0.5f, 0.8f, ratio );
                            var rotationNeeded = Quaternion.Slerp( currentFoot.defaultRotation, farmostReachedFootAngle, Mathf.InverseLerp( 1, farmostStuckPercentageForLifting, currentFoot.StuckPercentage() ) );
                            currentFoot.ChangeRotationButKeepAnchoredToGround( rotationNeeded );
                            canStartNewStep = false;
                        }
                    }
                    // Starting a lift records the footstep, detaches the foot, stores the spread
                    // and lift tick, tells the last crack, and restarts the rewind recording at
                    // this step.
                    if( canStartNewStep )
                    {
                        if( ShouldRecordInput ){
                            recordedInput.AddFootStep( fixedFrameCount, currentFootIndex, currentFoot.solePos.z );
                        }
                        hasLiftedCurrentFoot = true;
                        currentFoot.isAttachedToGround = false;
                        currentFoot.needsToTouchGround = false;
                        backFootDistanceWhenPickedUp = differenceBetweenSoles;
                        startedLiftingCurrentFootAtFixedFrame = fixedFrameCount;
                        if( lastCrackSteppedOver != null ){
                            lastCrackSteppedOver.StartedLiftingNextFoot();
                        }
                        RestartRecording();
                    }
                }
            }
            else if( currentFoot.IsStuckToGround ){
                // When no new step can start, a stuck foot's stuck time is reset to 33.
                currentFoot.ResetStuckTime( 33 );
            }
        }
        
        var comboType = World.Instance.comboType;
        
        // In normal and speedup combos, staying on the last crack without lifting the next foot
        // for longer than it allows loses the combo.
        if( lastCrackSteppedOver != null ){
            if( comboType == World.ComboType.NORMAL || comboType == World.ComboType.SPEEDUP ){
                if( lastCrackSteppedOver.stepCount == 1 && lastCrackSteppedOver.firstStartedLiftedNextFootAtTime <= 0 )
                {
                    var time = Time.time - lastCrackSteppedOver.firstSteppedOnAtTime;
                    
                    if( time > lastCrackSteppedOver.timeNeededToLiftFootBeforeLosingCombo ){
                        LoseCombo();
                    }
                }
            }
        }
        // A given-up foot still in the air drops as soon as canDropFoot allows it.
        if( hasLiftedCurrentFoot && !hasStoppedLiftingCurrentFoot && hasGivenUpLiftingCurrentFoot && canDropFoot ){
            GiveUpLiftingCurrentFoot();
        }

        // Before any input, the next foot is pulled down so both feet start grounded.
        if( !hasHasInputDown && !nextFoot.isAttachedToGround ){
            nextFoot.needsToTouchGround = true;
        }

        if( hasHasInputDown && !currentFoot.isAttachedToGround && !currentFoot.needsToTouchGround )
        {
            var difference = differenceBetweenSoles;

            // Height follows a curve over the spread gained since the lift, from 0 to 0.5.
            // Example: a gain of 0.25 evaluates the curve at 0.5. The result never goes below the
            // foot's starting height.
            var heightScale = Game.Instance.backFootPickupCurve.Evaluate(Mathf.InverseLerp(0,0.5f,difference - backFootDistanceWhenPickedUp));
            var newTargetFootHeight = Mathf.Max(Mathf.Lerp(0,movementProperties.stepTopHeight,heightScale),currentFoot.CalculateStartingFootHeight());

            currentFoot.MoveForwards( movementProperties.footSpeed, movementProperties.forwardAcceleration );
            currentFoot.MoveToHeight( newTargetFootHeight );
        }

        // A grounded, unstuck current foot is also pushed forwards with the grounded speeds while
        // a step is wanted.
        if( hasHasInputDown && !hasGivenUpLiftingCurrentFoot && currentFoot.isAttachedToGround && !currentFoot.IsStuckToGround )
        {
            currentFoot.MoveForwards( movementProperties.groundedFootSpeed, movementProperties.groundedForwardAcceleration );
        }

        // All feet finish PreUpdateFoot before any UpdateFoot runs. With two feet, i+1 wraps, so
        // feet[1] is handled before feet[0].
        if( hasFallenOver == false ){
            for (int i = 0; i < feet.Length; i++) {
                var foot = feet.GetWrappedElementOrDefault( i + 1 );
                foot.PreUpdateFoot();
            }
            for (int i = 0; i < feet.Length; i++) {
                var foot = feet.GetWrappedElementOrDefault( i + 1 );
                foot.UpdateFoot();
            }
        }

        // In timed mode, a grounded front foot reaching z 40 ends the run as a checkpoint. The
        // main player records the distance; others play the override sound.
        if( inFrontFoot != null && World.Instance.scoreType == World.ScoreType.TIMED && HasStartedStepping ){
            var checkpointLength = 40f;

            if( inFrontFoot.isAttachedToGround ){
                if( inFrontFoot.tippyToePos.z >= checkpointLength )
                {
                    if( characterType == CharacterType.MainPlayer ){
                        World.Instance.DistanceReached.SetMax( Game.Instance.GetDistanceForWorldPosition( World.Instance.checkpointLength ) );
                    }else{
                        Utils.PlayUI( World.Instance.checkpointCompleteOverrideSound );
                    }
                    FallOver( DeathType.ReachedCheckpoint, inFrontFoot, true );
                }
            }
        }

        // Past the soft limit, a lethal overstretch kills. In a world with no overstretch death, a
        // released, grounded, unstuck current foot instead marks the lift given up.
        if( !hasFallenOver && hasStretchedToFar( false ) )
        {
            if( hasStretchedToFar( true ) )
            {
                FallOver( DeathType.Stretch, inFrontFoot );
            }
            else if( !hasFallenOver && !hasGivenUpLiftingCurrentFoot && currentFoot.isAttachedToGround && !currentFoot.IsStuckToGround && !actualMouseDown )
            {
                hasGivenUpLiftingCurrentFoot = true;
            }
        }

        // Replay events use frames counted from the start of playback. Entries more than 3 ticks
        // old are dropped, and death entries reproduce the same death.
        if( !hasFallenOver && recordedInputPlaybackState.startedReadingFromFixedFrame > 0 ){
            var localFrame = fixedFrameCount - recordedInputPlaybackState.startedReadingFromFixedFrame;

            for (int i = 0; recordedInput != null && i < recordedInputPlaybackState.unhandledEventsCount; i++) {
                var dealtWithIt = false;
                var entry = recordedInputPlaybackState.unhandledEvents[ i ];

                var diffTime = localFrame - entry.frame;

                if( diffTime > 3 ){
                    dealtWithIt = true;
                }

                if( !dealtWithIt ){
                    var deathType = RecordedEventId.GetDeathTypeForEventId( entry.eventId );
                    if( deathType != DeathType.NotDead ){
                        dealtWithIt = true;
                        FallOver( deathType, inFrontFoot, true );
                    }
                }

                if( dealtWithIt ){
                    recordedInputPlaybackState.unhandledEvents.RemoveAt( i );
                    i--;
                }
            }
            // When the recording ends, the run finishes: as a checkpoint on race tracks and as a
            // stretch death elsewhere.
            if( recordedInputPlaybackState.hasEnded ){
                FallOver( World.Instance.worldType == WorldType.RaceTrack ? DeathType.ReachedCheckpoint : DeathType.Stretch, inFrontFoot, true );
            }
        }

        // Posture forces pull the pelvis, belly, shoulders, arms and head toward targets built
        // from the feet, breathing, dancing and look-at state.
        if( !hasFallenOver )
        {
            BodySliceProperties bodySliceProperties = null;
            var hipSwivelAmount = 30f;
            if( desiredBodySlice != null ){
                bodySliceProperties = desiredBodySlice.properties as BodySliceProperties;
            }
            if( bodySliceProperties != null ){
                hipSwivelAmount = bodySliceProperties.torsoZSway;
            }

            var yDir = currentBaseRotation * Vector3.forward;

            var backFootAnklePos = backFoot.anklePos;
            var newStepFootAnklePos = inFrontFoot.anklePos;

            breathingTimer += Game.unscaledDeltaTime;
            // 0.8^sin swings between 0.8 and 1.25. The rotation terms swing between 0.75 and 1.33,
            // converted to radians, and between 0.66 and 1.52, each on its own period.
            var breathingPingPong = Mathf.Pow(0.8f,Mathf.Sin((breathingTimer)*1.5f));
            var breathingPingPongRot = Mathf.Deg2Rad * Mathf.Pow(0.75f,Mathf.Sin((breathingTimer)*1.8f+0.5f));
            var breathingPingPongRot2 = Mathf.Pow(0.66f,Mathf.Sin((breathingTimer)*3.2f+0.6f));

            breathingPingPong *= legStrength;
            breathingPingPongRot *= legStrength;
            breathingPingPongRot2 *= legStrength;

            var shoulderPelvisUnfix = 0f;
            var baseTorsoFriction = 1f;
            if( bodySliceProperties != null ){
                shoulderPelvisUnfix = breathingPingPong * bodySliceProperties.shoulderPositionFixScale;
                breathingPingPong *= bodySliceProperties.pelvisPositionFixScale;
                breathingPingPongRot *= bodySliceProperties.pelvisRotationFixScale;
                baseTorsoFriction = bodySliceProperties.torsoFriction;
            }

            // The pelvis height comes from Pythagoras on half the ankle spread. Example:
            // averageLegLength 1 and ankles 1.2 apart give sqrt(1 - 0.36) = 0.8, and a spread
            // beyond two leg lengths gives 0.
            var heightOffLegs = Utils.Abs(Vector3.Dot( newStepFootAnklePos, yDir ) - Vector3.Dot( backFootAnklePos, yDir )) / 2f;
            var pelvisBaseHeight = Utils.Squared(averageLegLength) - Utils.Squared(heightOffLegs);
            var calculatedPelvisBaseHeight = pelvisBaseHeight>0?Mathf.Sqrt(pelvisBaseHeight):0;
            
            var ratioFootForSending = Vector3.Lerp( backFootAnklePos, newStepFootAnklePos, .5f );
            ratioFootForSending.y = (calculatedPelvisBaseHeight  + currentBasePosition.y);
            
            // The target x is the average of the two feet's x.
            ratioFootForSending.x = (feet[0].transform.position.x + feet[1].transform.position.x)/2.0f;

            Vector3 pelvisRestingPosition = Vector3.zero;
            float timeOffset = 0f;

            // Dance forces apply to bystanders, whenever the sticker editor asks for dancing, and
            // to the active instance in gameplay or world select with danceWhileWalking and a full
            // property match.
            var shouldApplyForces = isBystander || Game.Instance.stickerEditorMenu.danceAmount > 0;

            if( Game.Instance.IsInGameplay && this == Instance || Game.Instance.IsInWorldSelect ){
                if( properties.danceWhileWalking && HasMatchingProperty( properties.characterProperties, true ) ){
                    shouldApplyForces = true;
                }
            }
            
            bool shouldDanceOnceFallen = this != BiPed.Instance && Game.Instance.IsInBadgeSelect;

            if( shouldApplyForces )
            {
                var music = Game.Instance.music;
                timeOffset = music.beatInSolo + dancingTimerOffset;

                // Within 2 seconds of a player death the dance fades out at 2 per second;
                // otherwise it eases toward the music's grooviness at 0.5 per second.
                if( Instance != null ){
                    if( Game.Instance.HasPlayerDied && Game.Instance.timeSincePlayerLastDied < 2 ){
                        currentDancingScalar = Mathf.MoveTowards( currentDancingScalar, 0, Game.unscaledDeltaTime * 2 );
                    }
                    else{
                        currentDancingScalar = Mathf.MoveTowards( currentDancingScalar, music.totalMusicGrooviness, Game.unscaledDeltaTime * 0.5f );
                    }
                }
            }

            var dancingAmount = currentDancingScalar;

            if( pelvis != null ){
                pelvisRestingPosition = pelvis.initialPosition + pelvis.initialRotation * this.groinOffset;
                // Before stepping, the pelvis target keeps its initial resting height instead of
                // the leg-derived one.
                if( !HasStartedStepping ){
                    ratioFootForSending.y = pelvisRestingPosition.y + currentBasePosition.y;
                }
                if( shouldApplyForces ){
                    ratioFootForSending += currentBaseRotation * Vector3.right * movementProperties.dancePelvisX.Evaluate( timeOffset ) * dancingAmount;
                    ratioFootForSending += currentBaseRotation * Vector3.up * movementProperties.dancePelvisY.Evaluate( timeOffset ) * dancingAmount;
                    ratioFootForSending += currentBaseRotation * Vector3.forward * movementProperties.dancePelvisZ.Evaluate( timeOffset ) * dancingAmount;
                }
                var pelvisCenterOfMass = this.groinPos;
                // A spring toward the target, scaled by pelvicForce and the breathing factor,
                // applied as acceleration at the groin.
                pelvis.body.AddForceAtPosition( (ratioFootForSending - pelvisCenterOfMass) * movementProperties.pelvicForce * breathingPingPong, pelvisCenterOfMass, ForceMode.Acceleration );
                var angularVelocity = pelvis.body.angularVelocity;
                pelvis.body.angularVelocity = angularVelocity;
                pelvis.body.velocity *= baseTorsoFriction;

                Debug.DrawRay( ratioFootForSending, yDir );
            }

            float torsoShift = 0;
            if( shouldApplyForces ){
                torsoShift += movementProperties.danceRotation.Evaluate( timeOffset ) * dancingAmount;
            }

            var dynamicTorsoRotif = Quaternion.identity;
            if( shouldApplyForces ){
                dynamicTorsoRotif *= Quaternion.Euler( 0,0,movementProperties.danceRotation.Evaluate( timeOffset ) * dancingAmount );
            }

            // The hips roll in proportion to the forward gap between the feet. Example: a 0.5 gap
            // with the default swivel of 30 rolls 15 degrees.
            dynamicTorsoRotif *= Quaternion.Euler( 0,0,(Vector3.Dot(feet[1].currentBasePosition,yDir)-Vector3.Dot(feet[0].currentBasePosition,yDir))*hipSwivelAmount );

            // The body's default forward tilt is prepended, except for non-active characters
            // dancing in badge select, which get none.
            if( bodySliceProperties != null ){
                if( shouldDanceOnceFallen ){
                    dynamicTorsoRotif = Quaternion.Euler( 0,0,0 ) * dynamicTorsoRotif;
                }
                else{
                    dynamicTorsoRotif = Quaternion.Euler( bodySliceProperties.defaultTorsoXRotation,0,0 ) * dynamicTorsoRotif;
                }
            }

            // Adds yaw equal to the angle between the torso's facing and the look-at direction in
            // the ground plane.
            if( lookatPosition != Vector3.zero ){
                var desiredHeadRotation = currentBaseRotation * dynamicTorsoRotif;
                var rot = Utils.Angle( Utils.GetXZ( desiredHeadRotation * Vector3.forward ) ) - Utils.Angle( Utils.GetXZ( lookatPosition - headCenter ) );
                dynamicTorsoRotif = Quaternion.Euler( 0, rot, 0 ) * dynamicTorsoRotif;
            }

            // The belly target is the pelvis target plus the resting pelvis-to-belly offset,
            // turned by the torso rotation.
            if( belly != null && pelvis != null )
            {
                var bellyMassCenter = belly.initialCenterOfMass;
                var bellyPelvisDistance = bellyMassCenter - pelvisRestingPosition;
                var pelvicTransformShift = ratioFootForSending + currentBaseRotation * dynamicTorsoRotif * bellyPelvisDistance;
                var bellyCOM = belly.centerOfMassPos;
                Debug.DrawRay( pelvicTransformShift, yDir );
                belly.body.AddForceAtPosition( (pelvicTransformShift - bellyCOM) * movementProperties.pelvicForce * breathingPingPong, bellyCOM, ForceMode.Acceleration );
                belly.body.velocity *= baseTorsoFriction;
            }

            // The shoulders follow the same pattern with their own scale, and only when that scale
            // is positive.
            if( desiredBodySlice != null && belly != null )
            {
                var shoulderContainer = desiredBodySlice.Shoulders;    
                if( shoulderContainer != null && bodySliceProperties.shoulderPositionFixScale > 0 ){
                    var shoulderMassCenter = shoulderContainer.initialCenterOfMass;
                    var shoulderPelvisDistance = shoulderMassCenter - pelvisRestingPosition;

                    var pelvicTransformShift = ratioFootForSending + currentBaseRotation * dynamicTorsoRotif * shoulderPelvisDistance;
                    var shoulderCOM = shoulderContainer.centerOfMassPos;
                    Debug.DrawRay( pelvicTransformShift, yDir );
                    shoulderContainer.body.AddForceAtPosition( (pelvicTransformShift - shoulderCOM) * movementProperties.pelvicForce * shoulderPelvisUnfix, shoulderCOM, ForceMode.Acceleration );
                    shoulderContainer.body.velocity *= baseTorsoFriction;
                }
            }
            
            FaceForward( pelvis, movementProperties.pelvicRotationFixForce * breathingPingPongRot, null, dynamicTorsoRotif );
            FaceForward( belly, movementProperties.pelvicRotationFixForce * breathingPingPongRot, null, dynamicTorsoRotif );
            
            // Arm swing ramps in from 5 to 20 ticks after a lift. Example: 12.5 ticks gives half
            // strength. The arm pushed back swaps when currentFootIndex is 0.
            if( HasStartedStepping && hasLiftedCurrentFoot && !hasStoppedLiftingCurrentFoot && desiredBodySlice != null )
            {
                var swingLevel = Mathf.InverseLerp( 5, 20, fixedFramesSinceCurrentFootWasLifted );
                if( swingLevel > 0 && bodySliceProperties != null )
                {
                    var forearmLeft = desiredBodySlice.ForearmL;
                    var forearmRight = desiredBodySlice.ForearmR;
                    if( currentFootIndex == 0 )
                    {
                        Utils.Swap( ref forearmLeft, ref forearmRight );
                    }
                    if(forearmLeft != null)
                    {
                        var center = forearmLeft.sharedMesh.bounds.center;
                        var extenalToStopHandsColliding = Vector3.right * Mathf.Sign( forearmLeft.initialPosition.x );
                        center.z = forearmLeft.sharedMesh.bounds.min.z;
                        var push = Vector3.forward * -bodySliceProperties.handSwayBackwardPush + extenalToStopHandsColliding * bodySliceProperties.handSwayOutwardPush;
                        push += Vector3.up*bodySliceProperties.handSwayUpwardPush;
                        var handCenter = forearmLeft.transform.TransformPoint( center );
                        forearmLeft.body.AddForceAtPosition( push * swingLevel, handCenter, ForceMode.Acceleration );
                    }
                    if(forearmRight != null)
                    {
                        var center = forearmRight.sharedMesh.bounds.center;
                        var extenalToStopHandsColliding = Vector3.right*Mathf.Sign( forearmRight.initialPosition.x );
                        center.z = forearmRight.sharedMesh.bounds.min.z;
                        var push = Vector3.forward * bodySliceProperties.handSwayForwardPush + extenalToStopHandsColliding * bodySliceProperties.handSwayOutwardPush;
                        push += Vector3.up*bodySliceProperties.handSwayUpwardPush;
                        var handCenter = forearmRight.transform.TransformPoint( center );
                        forearmRight.body.AddForceAtPosition( push * swingLevel, handCenter, ForceMode.Acceleration );
                    }
                }
            }
            
            // The head aims at the look-at target first, then the camera if the slice asks for it,
            // then, for bystanders, the active player's head.
            if( desiredHeadSlice != null )
            {
                var headRotationForceDir = Vector3.zero;
                var headRotationDampeningPower = .95f;
                var headFaceForce = 10f;
                var vectorYMult = 0.5f;
                var limitHeadRotation = true;

                if( isBystander && Instance != null && desiredHeadSlice != null )
                {
                    headRotationForceDir = Instance.headCenter - headCenter;
                }
                if( desiredHeadSlice.lookAtCamera )
                {
                    headRotationForceDir = MainCamera.InstancePos - headCenter;
                }
                // A look-at target is consumed here and turns the head hard, with no limit and no
                // smoothing.
                if( lookatPosition != Vector3.zero )
                {
                    headRotationForceDir = lookatPosition - headCenter;
                    lookatPosition = Vector3.zero;
                    headFaceForce = 1000;
                    head.body.angularVelocity *= 0.9f;
                    vectorYMult = 1f;
                    limitHeadRotation = false;
                    headRotationDampeningPower = 0;
                }

                var desiredForward = Quaternion.identity;
                // Targets 15 or more away are ignored. Example: an angle of 60 and a distance of
                // 10 allow 50 × 1 × 0.625 = 31.25 degrees; angles above 90 allow none.
                if( headRotationForceDir != Vector3.zero && headRotationForceDir.magnitude < 15 ){
                    headRotationForceDir.y *= vectorYMult;
                    desiredForward = Quaternion.FromToRotation( currentBaseRotation * Vector3.forward, headRotationForceDir);
                    float angle = Quaternion.Angle( Quaternion.identity, desiredForward );
                    if( limitHeadRotation ){
                        desiredForward = Quaternion.RotateTowards( Quaternion.identity, desiredForward, 50 * Mathf.InverseLerp( 90, 70, angle ) * Mathf.InverseLerp( 15, 7, headRotationForceDir.magnitude ) );
                    }
                }

                // With dampening 0.95 the offset moves 5% toward the target each tick; with 0 it
                // snaps.
                currentHeadForwardsOffset = Quaternion.Slerp( desiredForward, currentHeadForwardsOffset, headRotationDampeningPower );
                var headSliceProperties = desiredHeadSlice.properties;
                FaceForward(head, headFaceForce * breathingPingPongRot2 * headSliceProperties.headRotationFixScale, null, currentHeadForwardsOffset);
            }
        }

        // In the air leg strength climbs 4 per second up to 1. On the ground it moves at 1 per
        // second toward 0.5 plus up to 0.5 as the spread falls from 1.5 to 0.5; a spread of 1.0
        // targets 0.75.
        if (isFootInTheAir)
            legStrength = Mathf.Min(legStrength + Time.deltaTime * 4, 1f);
        else
            legStrength = Mathf.MoveTowards(legStrength,0.5f + Mathf.InverseLerp(1.5f, 0.5f, Utils.Abs(differenceBetweenSoles))*0.5f, Time.deltaTime);
    }

    /// <summary>
    /// True when the front toe is past min and the back heel is not beyond max, so the feet overlap
    /// the span.
    /// </summary>
    public bool AreFeetWithinRegion( float min, float max ){
        if( inFrontFoot != null && inFrontFoot.tippyToePos.z > min )
        {
            if( backFoot != null && backFoot.heelPos.z <= max )
            {
                return true;
            }
        }
        return false;
    }

    public bool FallOver( DeathType withDeathType, Foot becauseOfFoot )
    {
        return FallOver( withDeathType, becauseOfFoot, false );
    }

    /// <summary>
    /// Applies a death and its effects. It returns true only if the death was accepted, and callers
    /// run their own effects only in that case.
    /// </summary>
    public bool FallOver( DeathType withDeathType, Foot becauseOfFoot, bool allowOnChallengeOpponent )
    {
        // Chasers only die from CaughtPlayer, and challenge opponents only when the caller allows
        // it.
        if( isChaser && withDeathType != DeathType.CaughtPlayer ){
            return false;
        }

        if( isChallengeOpponent && allowOnChallengeOpponent == false ){
            return false;
        }
        
        // A live, non-invincible character can die, and a MenuSwap overrides any other state, even
        // an earlier death.
        if( (!hasFallenOver && !movementProperties.isInvincible && !DebugOptions.Invincible ) || (withDeathType == DeathType.MenuSwap && deathType != DeathType.MenuSwap) )
        {
            var isActiveInstance = this == Instance;
            if( becauseOfFoot == null ){
                becauseOfFoot = currentFoot;
            }
            if( ground != null )
            {
                LoseCombo();
            }
            // Every death except a menu swap is recorded with the foot's sole position so a replay
            // can reproduce it.
            if( withDeathType != DeathType.MenuSwap ){
                RecordEvent( RecordedEventId.GetEventIdForDeathType( withDeathType ), becauseOfFoot.solePos.z );
            }

            hasPlayedDeathVO = false;
            accelerateForNextNumberOfFrames = totalNumberOfFixedFramesToAccelerateFor;
            
            footThatCausedDeath = becauseOfFoot;
            deathType = withDeathType;
            m_unscaledTimeOfDeath = Game.unscaledTime;
            m_fixedFrameOfDeath = fixedFrameCount;
            
            // The active instance becomes a corpse unless an auto revive will follow.
            if( isActiveInstance && WillAutoRevive == false ){
                CharacterTurnTable.Instance.MakeCorpse( this );
            }

						// Plays the sound for the death type. Burn and monster deaths also stamp
						// their times.
						switch( deathType ){
			      	case DeathType.Crack: {
			      		RandomSoundCollectionHelper.PlayNextSound( properties.crackDeathSounds, AudioMixerType.Foley );
			      		break;
			      	}
			        case DeathType.Stretch: {
			          RandomSoundCollectionHelper.PlayNextSound( properties.overStepDeathSound, AudioMixerType.Foley );
			          break;
			        }
			        case DeathType.Burned: {
			          m_lastBurnedAtTime = Time.time;
			          break;
			        }
			        case DeathType.CaughtPlayer: {
			          RandomSoundCollectionHelper.PlayNextSound( properties.caughtPlayerDeathSound, AudioMixerType.Foley );
			          lastMonsterCollision = Time.time;
			          break;
			        }
			        case DeathType.Ice: {
			          RandomSoundCollectionHelper.PlayNextSound( properties.crackDeathSounds, AudioMixerType.Foley );
			          break;
			        }
			        case DeathType.ReachedCheckpoint:
			          break;
						}
            
            if( isActiveInstance )
            {
                Inventory.Instance.GetItem("DeathCount_" + deathType, 0).Value++;
            }
            
            // Each body may lose its joint by chance and is handed to physics; arms get half mass.
            // A monster catch gives each body a push scaled by its mass, which FixedUpdate applies
            // as acceleration.
            foreach (var body in allBodies)
            {
                var r = body.body;
                if( body.properties != null && Utils.RandomBool( body.properties.chanceOfDetatchingOnDeath ) )
                {
                    if( body.joint != null )
                    {
                        Destroy( body.joint );
                        body.joint = null;
                    }
                }
                var wasKinematic = r.isKinematic;
                if( body.isKinematic || body == pelvis )
                {
                    body.isKinematic = false;
                }
                if( body.name.ToLower().Contains( "arm" ) )
                {
                    body.massScale = 0.5f;
                }
                if( deathType == DeathType.CaughtPlayer ){
                    var factor = ( isChaser ? GlobalReferences.Instance.monsterFactor : GlobalReferences.Instance.playerFactor );
                    body.afterDeathAccelerationDirection = GlobalReferences.Instance.deathForce * factor * body.body.mass;
                }
            }
            // The forearms get random after-death pushes, the right one roughly opposite the left.
            // The surviving foot gets a random push forced upward.
            if( desiredBodySlice != null )
            {
                var dir = UnityEngine.Random.onUnitSphere;
                var dir2 = Vector3.Slerp(-dir,UnityEngine.Random.onUnitSphere,0.5f);
                if( desiredBodySlice.ForearmL != null )
                {
                    desiredBodySlice.ForearmL.afterDeathAccelerationDirection = dir*UnityEngine.Random.Range(5f,20f);
                }
                if( desiredBodySlice.ForearmR != null )
                {
                    desiredBodySlice.ForearmR.afterDeathAccelerationDirection = dir2*UnityEngine.Random.Range(4f,50f);
                }

                if( footThatCausedDeath != null && footThatCausedDeath.otherFoot != null)
                {
                    var body = footThatCausedDeath.otherFoot.bodyContainer;
                    body.afterDeathAccelerationDirection = UnityEngine.Random.onUnitSphere*UnityEngine.Random.Range(4f,50f);
                    body.afterDeathAccelerationDirection.y = Utils.Abs(body.afterDeathAccelerationDirection.y);
                }
            }
            if( footThatCausedDeath != null && deathType == DeathType.Stretch )
            {
                footThatCausedDeath.bodyContainer.massScale = 5;
            }
            // An ice death launches the foot up and forward harder with a larger gap. Example: a
            // gap of 1.5 gives (0, 1.5, 1) × 125.
            if( footThatCausedDeath != null && deathType == DeathType.Ice ){
                var soleGap = Mathf.Abs(footThatCausedDeath.solePos.z - footThatCausedDeath.otherFoot.solePos.z)/1;
                footThatCausedDeath.bodyContainer.afterDeathAccelerationDirection = new Vector3(0,1.5f,1)*Mathf.LerpUnclamped(50,100,soleGap);
            }
            // Both feet leave the ground, and each rotation is stored for the death-foot turn in
            // FixedUpdate.
            foreach (var foot in feet)
            {
                foot.isAttachedToGround = false;
                foot.rotationAtDeath = foot.currentRotation;
            }
            // For the active instance the game is told of the death unless it will auto-revive.
            // The death stinger plays except at checkpoints, and the death screen shows except for
            // menu swaps.
            if( isActiveInstance )
            {
                if( WillAutoRevive == false ){
                    Game.Instance.PlayerDied();
                }
                if( deathType != DeathType.MenuSwap )
                {
                    if( deathType != DeathType.ReachedCheckpoint )
                    {
                        RandomSoundCollectionHelper.PlayNextSound(Game.Instance.deathStingers, AudioMixerType.UI);
                    }
                    Game.Instance.youDied.SetActive(true);
                }
            }
            if( ground != null )
            {
                ground.lastCollectedComboNumber = 0;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Always false.
    /// </summary>
    public bool shouldBeShocked { get {
        return false;
    } }
}
