/**
 * ObstacleObject.cs
 * This class is all the initialization and usage for obstacles, including
 * geysers and webs.
 */

using UnityEngine;
using System;

/*
 * Class 	: ObstacleObject
 * Params	: None
 * Func		: Small controller class for obstacle initialization and behaviours
 *					Handles management of the pool
 */
 
public class ObstacleObject 
{
	// Pool of free obstacles and list of alive obstacles
	public static ObstacleObject pool = null;
	public static ObstacleObject alive;
	public ObstacleObject Next;
	
	// Reference to the original datafile
	public Obstacle info;
	
	// Crack this obstacle is following.
	public Crack parentCrack;
	
	// Has the hole be fixed by the player?
	public bool isFilled;
	
	// Index to choose which set of stats [0-stats.length) refers to
	public int statsIndex;
	public int amountToFire = 0;
	
	// Timer for each phase of the fire status
	public float timer = 0f;
	public float blockTimer;
	
	// Cache of the child particle systems
	public ParticleSystem[] particleSystems;
	
	// Cache of the child audio sources
	public AudioSource[] audioSources;
	
	// Caches of the sound collections
	public RandomSoundCollection[] soundCollections;
	
	private Foot[] trackedFeet = new Foot[2];
	private Transform[] attachments = new Transform[2];
	private float[] attachTime = new float[]{-1f,-1f};
	private Vector3[] startPos = new Vector3[]{Vector3.zero,Vector3.zero};
	private Vector3[] origPos = new Vector3[]{Vector3.zero,Vector3.zero};
	
	// Reference to the active visual GameObject
	public GameObject visual;
	
	// has the obstacle been initialized properly?
	private bool setup;
	
	public readonly float totalShakeTime = 0.2f;
	public readonly float shakeDisplacement = 0.06f;
	private Vector3 originalPosition;
	private bool blockingLastFrame;
	private Transform baseBone;
	private float shakeTime;
	
	/*
	 * Function : ObstacleObject::GetNewObstacle()
	 * Params	: obstacle - name of the obstacle to load
	 * Func		: Get a new obstacle from the pool
	 */
	public static ObstacleObject GetNewObstacle(string obstacle, System.Random random)
	{
		// Create the object
		ObstacleObject ret = pool ?? new ObstacleObject();
		
		// Load the obstacle
		Obstacle info = Obstacle.GetLoadInfo(obstacle);
		// With a single stats entry the random generator is never consumed, so the seeded sequence
		// only advances for obstacles that have a choice.
		ret.statsIndex = info.stats.Length > 1 ? random.Next(0, info.stats.Length) : 0;
		
		// Initialize it
		ret.Init(info);
		
		// Pull it from the pool
		pool = ret.Next;
		
		// Add it to the list
		ret.Next = alive;
		// Reused and new objects are both pushed on the front of the alive list, so the most
		// recently created obstacle is walked first.
		alive = ret;
		
		// Return
		return ret;
	}

	/*
	 * Function : ObstacleObject::ReleaseObstacle()
	 * Params   : obj - object to release
	 * Func     : Return the object to the pool
	 */
	public static void ReleaseObstacle(ObstacleObject obj)
	{
		if (obj != null)
		{
			// Clear refs
			obj.info = null;
			obj.parentCrack = null;
		
			// Remove it from the alive list
			if (alive == obj)
			{
				// The alive list is singly linked, so removal needs the predecessor; when obj is
				// not found the list is left as is.
				alive = obj.Next;
			}
			else
			{
				for (ObstacleObject cur = alive; cur != null; cur = cur.Next)
				{
					if (cur.Next == obj)
					{
						cur.Next = obj.Next;
						break;
					}
				}
			}
		
			// Place it into the pool
			obj.Next = pool;
			// Next is overwritten here, so any caller still walking the alive list through this
			// object continues into the pool instead.
			pool = obj;
		}
	}
	
	/*
	 * Function : ObstacleObject::ResetScene()
	 * Params	: offset - displacement to move objects by
	 * Func		: Reset the active objects by the offset
	 */
	public static void ResetScene(Vector3 offset)
	{
		// Walk the list of alive obstacles
		for (ObstacleObject cur = alive; cur != null; cur = cur.Next)
		{
			cur.Reset(offset);
		}
	}
	
	/// <summary>
	/// A non-negative obstacleIndexOverride on the crack wins over the randomly chosen statsIndex
	/// and indexes info.custom instead of info.stats.
	/// </summary>
	public Obstacle.Stats Stats { get { return parentCrack.obstacleIndexOverride < 0 ? info.stats[statsIndex] : info.custom[parentCrack.obstacleIndexOverride]; } }
	
	/*
	 * Function : ObstacleObject::Init()
	 * Params	: info - reference to the original datafile
	 * Func		: Setup the object
	 */
	public void Init(Obstacle obstacle)
	{
		// Save reference
		info = obstacle;
		
		// Setup defaults
		blockTimer = 0f;
		// Clearing setup makes the next Update rebuild the particle and audio caches, since a
		// pooled object may now have a different visual.
		setup = false;
		isFilled = false;
	}
	
	/*
	 * Function : ObstacleObject::Reset()
	 * Params	: offset - displacement to move the object by
	 * Func		: Reset the object by the offset
	 */
	public void Reset(Vector3 offset)
	{
	}
	
	public void Update()
	{
		if (!setup)
		{
			// Check that we have a visual
			if (visual == null)
			{
				Debug.LogFormat("Crack, {0} no longer has a visual", info.name);
				return;
			}
		
			// Geyser and web code index these caches by the Child enum, so the order of children
			// under the visual must match that enum.
			particleSystems = visual.GetComponentsInChildren<ParticleSystem>();
			audioSources = visual.GetComponentsInChildren<AudioSource>();

			if (parentCrack.crackType == Crack.CrackType.WEB)
			{
				soundCollections = new RandomSoundCollection[] { GlobalReferences.Instance.webStuckSounds, GlobalReferences.Instance.webUnstuckSounds };
				FirstUpdate_Web();
			}
		
			// Centres the visual on the crack: for localStartPoint 2, minPos 1 and maxPos 3 the z
			// offset is 2 - 1 = 1.
			Vector3 defaultPos = new Vector3(0f, 0.0625f, parentCrack.localStartPoint - (parentCrack.maxPos - parentCrack.minPos)*0.5f);
			Utils.SetLocalTransformMatrix(visual.transform, Matrix4x4.TRS(defaultPos, Quaternion.identity, Vector3.one));
			// Jitter in the geyser update is added to this rest position, so it must be captured
			// after the transform is set.
			originalPosition = visual.transform.localPosition;
		
			setup = true;
		}
		
		if (parentCrack.crackType == Crack.CrackType.FILLED)
		{
			Update_Filled();
		}
		if (parentCrack.crackType == Crack.CrackType.GEYSER)
		{
			Update_Geyser();
		}
		if (parentCrack.crackType == Crack.CrackType.WEB)
		{
			// Web visuals are repositioned every frame, so originalPosition tracks any change to
			// the crack's start point or extent.
			Vector3 defaultPos = new Vector3 (0f, 0.0625f, parentCrack.localStartPoint - (parentCrack.maxPos - parentCrack.minPos) * 0.5f);
			Utils.SetLocalTransformMatrix (visual.transform, Matrix4x4.TRS (defaultPos, Quaternion.identity, Vector3.one));
			originalPosition = visual.transform.localPosition;
			Update_Web();
		}
	}

	public void FixedUpdate()
	{
		if (parentCrack.crackType == Crack.CrackType.GEYSER)
		{
			FixedUpdate_Geyser();
		}
	}

	/// <summary>
	/// A filled obstacle never blocks, whatever is left in blockTimer.
	/// </summary>
	public bool IsBlocking { get { return blockTimer > 0f && !isFilled; } }

	public void Fill()
	{
		isFilled = true;
	}

	public void SteppedOn(Foot foot)
	{
		if (parentCrack.crackType == Crack.CrackType.WEB)
		{
			SteppedOn_Web(foot);
		}
	}
	
	public void SteppedOff(Foot foot)
	{
		if (parentCrack.crackType == Crack.CrackType.WEB)
		{
			SteppedOff_Web(foot);
		}
	}

	public void Update_Filled()
	{
		// Turn off all particle emitters
		if (particleSystems != null)
		{
			for (int i = 0; i < particleSystems.Length; ++i)
			{
				if (particleSystems[i] != null)
				{
					var emission = particleSystems[i].emission;
					emission.enabled = false;
					particleSystems[i].Stop();
				}
			}
		}
		
		// Turn off all audio
		if (audioSources != null)
		{
			for (int i = 0; i < audioSources.Length; ++i)
			{
				if (audioSources[i] != null)
				{
					audioSources[i].Stop();
				}
			}
		}
	}
	
	public void Update_Geyser()
	{
		// evalutate where we are in the fire cycle. If the fire cycle is stopped then time is pushed forward to the next fire whenever we are in it
		var cycleOffset = Time.time
			- Time.deltaTime					// Pause so that the timings work
			+ parentCrack.obstacleTimeOffset;	// Allow for staggering of geysers
		// Adding obstacleTimeOffset shifts each geyser within the same cycle. For example, with
		// CycleTime 4, time 9 and offset 1 the cycle time is 10 % 4 = 2.
		var cycleTime = cycleOffset % Stats.CycleTime;
		
		// The first reloadTime seconds of each cycle are the quiet reload phase; timer holds how
		// long remains until the first shot.
		if (cycleTime < Stats.reloadTime)
		{
			amountToFire = 0;
			timer = Stats.reloadTime - cycleTime;
		}
		else
		{
			cycleTime -= Stats.reloadTime;
			// Shots in the firing phase are rateOfFire apart. For example, 0.7 s in with a rate of
			// 0.5 gives shotsFired 2, timer 0.3 and amountToFire clipSize - 2.
			var shotsFired = Mathf.FloorToInt(cycleTime / Stats.rateOfFire) + 1;
			amountToFire = Stats.clipSize - shotsFired;
			timer = (shotsFired * Stats.rateOfFire) - cycleTime;
		}
		
		// Time.deltaTime is subtracted here after also being taken off Time.time above, so a shot
		// due within this frame reaches zero now.
		timer -= Time.deltaTime;
		
		// Update the pre-fire effect
		if (timer <= 1f)
		{
			// The pre-fire effect also starts up to one second before every shot inside a clip,
			// not only before the first one.
			if (particleSystems[(int)Child.FirePreShotSource] != null)
			{
				if (particleSystems[(int)Child.PreFire].emission.enabled == false)
				{
					var emission = particleSystems[(int)Child.PreFire].emission;
					emission.enabled = true;
					
					if (audioSources[(int)Child.FirePreShotSource] != null)
					{
						if (!audioSources[(int)Child.FirePreShotSource].isPlaying)
						{
							audioSources[(int)Child.FirePreShotSource].pitch = UnityEngine.Random.Range(0.9f,1.1f);
							audioSources[(int)Child.FirePreShotSource].Play();
						}
					}
				}
			}
		
			Vector2 jitterAmount = UnityEngine.Random.insideUnitCircle * 0.0225f;
			visual.transform.localPosition = new Vector3(jitterAmount.x, 0f, jitterAmount.y) + originalPosition;
		}
		
		// Toggle clips/reloads
		if (timer <= 0f)
		{
			// An empty clip refills to clipSize before one shot is counted, so the next wait after
			// the last shot is reloadTime.
			amountToFire = (amountToFire <= 0 ? Stats.clipSize : amountToFire) - 1;
			timer = (amountToFire <= 0 ? Stats.reloadTime : Stats.rateOfFire);
			// projectileSpeed is used as the length of time the flame blocks after each shot.
			blockTimer = Stats.projectileSpeed;
			
			// Turn off the pre-flare
			if (particleSystems[(int)Child.PreFire] != null)
			{
				var emission = particleSystems[(int)Child.PreFire].emission;
				emission.enabled = false;
			}
			
			// Play puff
			if (particleSystems[(int)Child.FireMuzzleFlash] != null)
			{
				particleSystems[(int)Child.FireMuzzleFlash].Play();
			}
			
			if (audioSources[(int)Child.FireShot] != null)
			{
				if (!audioSources[(int)Child.FireShot].isPlaying)
				{
					// If we're ready to fire, we'll set the first flame
					audioSources[(int)Child.FireShot].pitch = UnityEngine.Random.Range(0.9f,1.1f);
					audioSources[(int)Child.FireShot].Play();
				}
			}
		}
		else
		{
			// Mathf.Max keeps blockTimer at zero so IsBlocking becomes false rather than drifting
			// below zero.
			blockTimer = Mathf.Max(0, blockTimer - Time.deltaTime);
		}
		
		if (particleSystems[(int)Child.FireLoop] != null)
		{
			var emission = particleSystems[(int)Child.FireLoop].emission;
			emission.enabled = IsBlocking;
		}

		if (IsBlocking)
		{
			if (audioSources[(int)Child.FireLoopSource] != null)
			{
				if (!audioSources[(int)Child.FireLoopSource].isPlaying)
				{
					// Start the looping flame sound
					audioSources[(int)Child.FireLoopSource].pitch = UnityEngine.Random.Range(0.9f,1.1f);
					audioSources[(int)Child.FireLoopSource].Play();
				}
			}
			
			// We're firing, shake it a little harder
			Vector2 jitterAmount = UnityEngine.Random.insideUnitCircle * 0.0375f;
			visual.transform.localPosition = new Vector3(jitterAmount.x, 0f, jitterAmount.y) + originalPosition;
			// Records the blocking state so the end-of-flame sound plays only on the frame the
			// flame stops.
			blockingLastFrame = true;
		}
		else
		{
			// If we were firing last frame, but we're no longer, start a finishing loop
			if (blockingLastFrame)
			{
				if (audioSources[(int)Child.FireEndShot] != null)
				{
					if (!audioSources[(int)Child.FireEndShot].isPlaying)
					{
						audioSources[(int)Child.FireEndShot].pitch = UnityEngine.Random.Range(0.9f, 1.1f);
						audioSources[(int)Child.FireEndShot].Play();
					}
				}
			}
			
			if (audioSources[(int)Child.FireLoopSource] != null)
			{
				if (audioSources[(int)Child.FireLoopSource].isPlaying)
				{
					audioSources[(int)Child.FireLoopSource].pitch = UnityEngine.Random.Range(0.9f, 1.1f);
					audioSources[(int)Child.FireLoopSource].Stop();
				}
			}
			blockingLastFrame = false;
		}
	}

	public void FixedUpdate_Geyser()
	{
		// The flame covers 0.2 units either side of the vent in z; the body test below also limits
		// x to the same half-width.
		var flameMin = visual.transform.position.z - 0.2f;
		var flameMax = visual.transform.position.z + 0.2f;
		
		if (IsBlocking)
		{
			if (Game.Instance.menuState == MenuState.Gameplay
				&& BiPed.Instance != null && parentCrack != null)
			{
				if (BiPed.Instance.hasFallenOver)
				{
					// Hit the entire body
					var hitBody = false;
					foreach (CharacterRigidbody rigidbody in BiPed.Instance.allBodies)
					{
						var hitOne = false;
						foreach (Collider c in rigidbody.colliders)
						{
							if (c.bounds.max.z >= flameMin && c.bounds.min.z <= flameMax
								&& c.bounds.max.x >= -0.2f && c.bounds.min.x <= 0.2f && c.bounds.min.y < 2f)
							{
								hitOne = true;
								hitBody = true;
							}
						}
						
						if (hitOne)
						{
							var mass = rigidbody.body.mass;
							// The force scales with mass, so every body part that was hit gets the
							// same upward acceleration.
							rigidbody.body.AddForce(Vector3.up * 170f * mass);
						}
					}
					
					if (hitBody)
					{
						BiPed.Instance.HitByFlames();
					}
				}
				
				if (BiPed.Instance.HasFeet)
				{
					var frontMost = BiPed.Instance.inFrontFoot.tippyToePos.z;
					var backMost = BiPed.Instance.backFoot.heelPos.z;
					
					// Right after the back foot lifts, its heel is eased over 0.15 s toward 0.5
					// behind the front toe, so a long stride is not burned by the trailing foot.
					if (!BiPed.Instance.backFoot.isAttachedToGround && frontMost - backMost > 0.5f)
					{
						backMost = Mathf.Lerp(backMost, frontMost - 0.5f, Mathf.InverseLerp(BiPed.Instance.backFoot.attachedToGroundChangedAtTime, BiPed.Instance.backFoot.attachedToGroundChangedAtTime + 0.15f, Time.time));
					}
			
					// Hit one of the feet
					if (frontMost >= flameMin && backMost <= flameMax)
					{
						if (audioSources[(int)Child.FireHitPlayer] != null)
						{
							if (!BiPed.Instance.hasFallenOver && !audioSources[(int)Child.FireHitPlayer].isPlaying)
							{
								audioSources[(int)Child.FireHitPlayer].PlayDelayed(0.75f);
							}
						}
			
						// Any overlap of the feet span with the flame knocks the player over, even
						// when the hit sound is not started.
						BiPed.Instance.FallOver(BiPed.DeathType.Burned, BiPed.Instance.currentFoot);
					}
				}
			}
		}
	}
	
	private void FirstUpdate_Web ()
	{
		var web = WebBuilder.CreateWeb (visual.transform);
		// Bone names must match what WebBuilder creates; index 0 is the right foot and index 1 the
		// left, matching the solePos.x test in the step handlers.
		baseBone = Utils.FindDirectChild (web, "Base").transform;
		
		attachments[0] = Utils.FindDirectChild (web, "FootR").transform;
		origPos[0] = attachments [0].localPosition;
		
		attachments[1] = Utils.FindDirectChild (web, "FootL").transform;
		origPos[1] = attachments [1].localPosition;
	}
	
	private void Update_Web()
	{
		for (int i = 0; i < trackedFeet.Length; ++i) {
			if (trackedFeet [i] == null) {
				// Frame-rate independent easing back to rest: each 1/60 s keeps 65% of the
				// remaining offset.
				attachments [i].localPosition = Vector3.Lerp (origPos [i], attachments [i].localPosition, Mathf.Pow (0.65f, Time.deltaTime * 60f));
				attachments [i].localRotation = Quaternion.Slerp (Quaternion.identity, attachments [i].localRotation, Mathf.Pow (0.65f, Time.deltaTime * 60f));
			} else {
				// Falling over releases the web, so a fallen player is never held by the feet.
				if (BiPed.Instance.hasFallenOver) {
					trackedFeet [i] = null;
					
					if (audioSources [(int)Child.WebContinious].isPlaying) {
						audioSources [(int)Child.WebContinious].Stop ();
					}
				} else {
					
					if (trackedFeet [i].CalculateStartingFootHeight () > 0f) {
						if (!audioSources [(int)Child.WebContinious].isPlaying) {
							audioSources [(int)Child.WebContinious].Play ();
						}
					} else if (audioSources [(int)Child.WebContinious].isPlaying) {
						audioSources [(int)Child.WebContinious].Stop ();
					}
					
					Foot foot = trackedFeet [i];

					float wobbleValue = GlobalReferences.Instance.webStickWobble.Evaluate (Time.time - attachTime [i]);
					
					Vector3 toePoint = foot.transform.TransformPoint (foot.toeAnchor);
					Vector3 heelPoint = foot.transform.TransformPoint (foot.heelAnchor);
					float difference = Mathf.Min (toePoint.y, heelPoint.y) - startPos [i].y;
					
					Vector3 endPos = foot.transform.TransformPoint (foot.jointToShin.anchor);
					// Within 0.05 units of lifting, the web point slides from the shin joint to
					// the foot point, and wobbleValue may overshoot because the lerp is unclamped.
					Vector3 trackedPos = Vector3.LerpUnclamped (startPos [i], Vector3.Lerp (endPos, toePoint, Mathf.InverseLerp (0f, 0.05f, difference)), wobbleValue);
					attachments [i].position = trackedPos;
					
					Vector3 diff = foot.tippyToePos - foot.heelPos;
					// The tilt is capped at 45 degrees and fades out as the foot rises to 0.05
					// units above where it was grabbed.
					attachments [i].rotation = Quaternion.AngleAxis (Mathf.Min (45, Mathf.DeltaAngle (Mathf.Atan2 (diff.y, diff.z) * Mathf.Rad2Deg, 0f)) * Mathf.Clamp01 (wobbleValue) * Mathf.InverseLerp (0.05f, 0f, difference), Vector3.left);
				}
			}
		}

		if (shakeTime > 0f) {
			Vector3 shake = UnityEngine.Random.onUnitSphere;
			shake.y = 0;
			
			// The shake shrinks linearly to nothing over totalShakeTime and runs on unscaled time,
			// so it still settles while the game is paused.
			baseBone.localPosition = shake * shakeDisplacement * shakeTime / totalShakeTime;
			shakeTime -= Game.unscaledDeltaTime;
		} else {
			baseBone.localPosition = Vector3.zero;
		}
	}

	private void SteppedOn_Web (Foot foot)
	{
		// A foot already stuck to the ground is not grabbed by the web.
		if (foot.IsStuckToGround)
			return;
		
		// The side of the sole picks the slot, so stepping on with the same foot again replaces
		// its earlier tracking.
		int index = foot.solePos.x > 0 ? 0 : 1;
		trackedFeet [index] = foot;
		attachTime [index] = Time.time;
		startPos[index] = attachments [index].position;

		particleSystems [(int)Child.WebEmitter0].transform.position = foot.transform.position;
		particleSystems [(int)Child.WebEmitter0].Play ();
		
		// Play the new sound
		audioSources[(int)Child.WebSource0].clip = RandomSoundCollectionHelper.NextSound(soundCollections[(int)Sounds.Web_Stuck]);
		audioSources [(int)Child.WebSource0].pitch = GetRandomWebStepPitch ();
		audioSources [(int)Child.WebSource0].Play ();
		
		shakeTime = totalShakeTime;
	}
	
	private void SteppedOff_Web (Foot foot)
	{
		int index = foot.solePos.x > 0 ? 0 : 1;
		
		trackedFeet [index] = null;
		attachTime [index] = -1f;
		
		if (audioSources [(int)Child.WebContinious].isPlaying) {
			audioSources [(int)Child.WebContinious].Stop ();
		}
		
		particleSystems [(int)Child.WebEmitter1].transform.position = foot.transform.position;
		particleSystems [(int)Child.WebEmitter1].Play ();
		
		// Play the new sound
		audioSources[(int)Child.WebSource1].clip = RandomSoundCollectionHelper.NextSound(soundCollections[(int)Sounds.Web_Unstuck]);
		audioSources [(int)Child.WebSource1].pitch = GetRandomWebStepPitch ();
		audioSources [(int)Child.WebSource1].Play ();
	}

	private float GetRandomWebStepPitch()
	{
		int rnd = UnityEngine.Random.Range (0, 3);
		if (rnd == 0)
			return 0.85f;
		if (rnd == 1)
			return 1f;
		return 1.15f;
	}
}
