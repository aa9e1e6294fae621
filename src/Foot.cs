/*
 * Simulates one foot of a two-footed character each fixed step and pushes the resulting pose to a
 * kinematic rigidbody with MovePosition and MoveRotation. After Initialize, the foot reads and
 * writes its own cached base position and rotation rather than the transform. UpdateFoot moves the
 * foot in one of two ways: it drifts a planted foot under friction and tilt, or it drops a lifted
 * foot, predicts where it will land with CalculateLanding, and attaches it when its lowest point
 * reaches ground height. UpdateFoot reads distanceToOtherFoot, which only PreUpdateFoot sets, so
 * PreUpdateFoot is expected to run first in each step. Each landing resets the sound and score
 * flags through the isAttachedToGround setter, which later code consumes once per step;
 * DrawFootStepEffect draws a strip under the last planted sole. A stuck state set by StickToGround
 * and counted down by CanUnstick pulls a planted foot back toward where it stuck.
 */
using System.Collections.Generic;
using UnityEngine;

public class Foot
{
	/// <summary>
	/// Sole length along world z; it sets the sole midpoint offset, the crack overlap width and the
	/// footprint strip length.
	/// </summary>
	public float footLength = 0.25f;

	/// <summary>
	/// Local toe and heel points, scaled by localScale and turned by currentRotation in
	/// TransformPoint.
	/// </summary>
	public Vector3 toeAnchor = new Vector3(0f, -0.19569f, -0.05f);

	public Vector3 heelAnchor = new Vector3(0f, 0.06896f, -0.05f);

	public Quaternion rotationAtDeath;

	/// <summary>
	/// Time of the last attach or lift; it stays -1 until the first change.
	/// </summary>
	public float attachedToGroundChangedAtTime = -1f;

	public CharacterRigidbody bodyContainer;

	public BiPed biPed;

	public bool needsToTouchGround;

	/// <summary>
	/// While true, currentBasePosition and currentRotation go straight to the transform; Initialize
	/// clears it, and the cached values become authoritative from then on.
	/// </summary>
	private bool __useBaseTransform = true;

	public Vector3 __currentBasePosition = Vector3.zero;

	public Quaternion __currentRotation = Quaternion.identity;

	private ConfigurableJoint __jointToShin;

	public Vector3 currentVelocity;

	public bool isLikelyToLandOnCrack;

	public bool shouldLandAtSamePositionAsOtherFoot;

	/// <summary>
	/// Eased toward desiredSpeedVariance by 3% per update and used as an exponent on
	/// footSpeedVariance.
	/// </summary>
	public float speedVariance;

	public float desiredSpeedVariance;

	/// <summary>
	/// Set by MoveForwards and applied by the next UpdateFoot, which zeroes the acceleration so a
	/// request lasts one step.
	/// </summary>
	private float currentMaxSpeed;

	private float currentAcceleration;

	/// <summary>
	/// A value of -1 means the current drop has not started; the first UpdateFoot that sees
	/// needsToTouchGround with -1 records the let-go pose and predicts the landing.
	/// </summary>
	private float firstNeededToTouchGroundAtTime = -1f;

	private bool __isAttachedToGround = true;

	public bool hasPlayedHeelSound = true;

	public bool hasPlayedToeSound = true;

	private bool hasClaimedScoreForLastStep = true;

	public Vector3 solePosWhenLastTouchingGround;

	/// <summary>
	/// A negative value means no height request; UpdateFoot applies a request once to a lifted foot
	/// and then resets it to -1.
	/// </summary>
	public float desiredYPos = -1f;

	private List<Vector3> points = new List<Vector3>();

	private List<Vector3> heelPoints = new List<Vector3>();

	private List<Vector3> letGoPoints = new List<Vector3>();

	private float distanceToOtherFoot;

	/// <summary>
	/// When set, a dropping foot's z is steered from its let-go z to the predicted landing z in
	/// step with its descent.
	/// </summary>
	private bool lerpToExpectedGroundedPosition;

	private Vector3 solePosWhenLetGoOfFoot;

	private Vector3 expectedLandingSolePosition;

	private Quaternion expectedLandingRotation;

	/// <summary>
	/// Predicted landing, counted in this foot's frameCount units.
	/// </summary>
	private int expectedLandingFrame;

	/// <summary>
	/// Z of the back of the footprint strip; a negative value means no strip has been placed yet.
	/// </summary>
	private float footStepEffectPosition = -1f;

	private Color footStepEffectColor;

	private MaterialPropertyBlock footStepEffectColourProperties;

	private bool hasSpawnedFootFeedback;

	/// <summary>
	/// Counts updates only while biPed.HasStartedStepping.
	/// </summary>
	public int frameCount;

	protected Crack stuckToGroundCrack;

	/// <summary>
	/// Steps left stuck; a positive value means stuck, and CanUnstick decrements it.
	/// </summary>
	protected int stuckToGroundTimer;

	/// <summary>
	/// Accumulated by CanUnstick, multiplied by 0.85 each planted update while stuck, and zeroed
	/// when a step is scored.
	/// </summary>
	protected float stuckToGroundForce;

	protected Vector3 stuckToGroundAtPos = Vector3.zero;

	public float defaultX => bodyContainer.initialPosition.x;

	public float defaultY => bodyContainer.initialPosition.y;

	public Quaternion defaultRotation => bodyContainer.initialRotation;

	public float footCollision => footLength;

	public Rigidbody footBody => bodyContainer.body;

	public Transform transform => bodyContainer.transform;

	public string name => transform.name;

	public ConfigurableJoint jointToShin => bodyContainer.joint;

	/// <summary>
	/// The body is made kinematic so only MovePosition and MoveRotation move it. The transform pose
	/// is copied before clearing the flag, so the getters return the same pose afterwards.
	/// </summary>
	public void Initialize()
	{
		isAttachedToGround = true;
		bodyContainer.isKinematic = true;
		__currentBasePosition = transform.position;
		__currentRotation = transform.rotation;
		__useBaseTransform = false;
		// Reads the cached pose, which now matches the transform.
		solePosWhenLastTouchingGround = solePos;
	}

	/// <summary>
	/// Side comes from the object name's final letter.
	/// </summary>
	public bool IsLeft => name.EndsWith("L");

	public bool hasFallenOver
	{
		get
		{
			if (biPed != null)
			{
				return biPed.hasFallenOver;
			}
			return false;
		}
	}

	public float attachedToGroundForTime
	{
		get
		{
			if (isAttachedToGround)
			{
				// Seconds since landing, or -1 while lifted.
				return Time.time - attachedToGroundChangedAtTime;
			}
			return -1f;
		}
	}

	public Vector3 currentBasePosition
	{
		get
		{
			if (!__useBaseTransform)
			{
				return __currentBasePosition;
			}
			return transform.position;
		}
		set
		{
			__currentBasePosition = value;
			if (__useBaseTransform)
			{
				transform.position = __currentBasePosition;
			}
			else if (footBody != null)
			{
				footBody.MovePosition(__currentBasePosition);
			}
		}
	}

	public Quaternion currentRotation
	{
		get
		{
			if (!__useBaseTransform)
			{
				return __currentRotation;
			}
			return transform.rotation;
		}
		set
		{
			__currentRotation = value;
			if (__useBaseTransform)
			{
				transform.rotation = __currentRotation;
			}
			else if (footBody != null)
			{
				footBody.MoveRotation(__currentRotation);
			}
		}
	}

	public Vector3 currentScale => transform.localScale;

	public Vector3 TransformPoint(Vector3 point)
	{
		// Builds the world point without the transform: the local point is scaled, rotated and
		// offset. For example, with unit scale and identity rotation, toeAnchor maps to base + (0,
		// -0.19569, -0.05).
		return currentBasePosition + currentRotation * Vector3.Scale(point, currentScale);
	}

	public Vector3 tippyToePos => TransformPoint(toeAnchor);

	public Vector3 anklePos => TransformPoint(jointToShin.anchor);

	public Vector3 heelPos => TransformPoint(heelAnchor);

	/// <summary>
	/// Uses the real transform, so it can lag the cached pose.
	/// </summary>
	public Vector3 center => transform.TransformPoint(bodyContainer.sharedMesh.bounds.center);

	/// <summary>
	/// Derives the sole midpoint from whichever end is lower, offset by half a foot along world z.
	/// For example, a toe at z 1.0 with footLength 0.25 gives a sole at z 0.875, at the toe's
	/// height.
	/// </summary>
	public Vector3 solePos
	{
		get
		{
			Vector3 toe = tippyToePos;
			Vector3 heel = heelPos;
			Vector3 halfFoot = Vector3.forward * footLength * 0.5f;
			Vector3 result = Vector3.zero;
			if (toe.y <= heel.y)
			{
				result = toe - halfFoot;
			}
			else
			{
				result = heel + halfFoot;
			}
			return result;
		}
	}

	public bool heelIsLower => heelPos.y < tippyToePos.y;

	public float lowestFootHeight => Mathf.Min(tippyToePos.y, heelPos.y);

	/// <summary>
	/// Replants the foot in place and shifts it forward by as much as the ground reports is needed
	/// to clear cracks over footLength + 0.1.
	/// </summary>
	public void ResurectFoot()
	{
		isLikelyToLandOnCrack = false;
		isAttachedToGround = true;
		needsToTouchGround = false;
		rotationAtDeath = Quaternion.identity;
		currentVelocity = Vector3.zero;
		if (ground != null)
		{
			currentBasePosition += Vector3.forward * ground.MovementNeededToAvoidAnyCracks(solePos.z, footLength + 0.1f);
		}
		// Placing this half a second in the past means that, when this foot is biPed.currentFoot,
		// the other foot's footprint is already fully faded, because that fade lasts 0.15 s.
		firstNeededToTouchGroundAtTime = Time.time - 0.5f;
	}

	public bool isAttachedToGround
	{
		get
		{
			return __isAttachedToGround;
		}
		// The setter acts only on a real change. Lifting clears the landing flags and the sound
		// flags so the next landing plays both sounds; landing marks the step as unscored.
		set
		{
			if (value != __isAttachedToGround)
			{
				lerpToExpectedGroundedPosition = false;
				attachedToGroundChangedAtTime = Time.time;
				solePosWhenLastTouchingGround = solePos;
				if (!value)
				{
					shouldLandAtSamePositionAsOtherFoot = false;
					isLikelyToLandOnCrack = false;
					firstNeededToTouchGroundAtTime = -1f;
					hasPlayedHeelSound = false;
					hasPlayedToeSound = false;
				}
				else
				{
					hasClaimedScoreForLastStep = false;
				}
				__isAttachedToGround = value;
			}
		}
	}

	public void MoveForwards(float maxSpeed, float acceleration)
	{
		currentMaxSpeed = maxSpeed;
		currentAcceleration = acceleration;
	}

	public void MoveToHeight(float yPos)
	{
		// The value is clamped at 0 and then raised by 0.0625, which is the ground contact height
		// used throughout. For example, -0.1 gives 0.0625 and 0.2 gives 0.2625.
		desiredYPos = Mathf.Max(0f, yPos);
		desiredYPos += 0.0625f;
	}

	private bool doDebugPoints => false;

	/// <summary>
	/// Returns the first entry in biPed.feet that is not this foot, or null if there is none.
	/// </summary>
	public Foot otherFoot
	{
		get
		{
			foreach (Foot foot in biPed.feet)
			{
				if (foot == this)
				{
					continue;
				}
				return foot;
			}
			return null;
		}
	}

	public void PreUpdateFoot()
	{
		// Positive when this foot's sole is ahead of the other's.
		distanceToOtherFoot = solePos.z - otherFoot.solePos.z;
	}

	public int expectedToHitGroundInFrames
	{
		get
		{
			// Planted gives 0; lifted but not dropping gives 1000; otherwise the result is the
			// frames left until the predicted landing, which turns negative if the landing comes
			// later than predicted.
			if (isAttachedToGround)
			{
				return 0;
			}
			if (!needsToTouchGround)
			{
				return 1000;
			}
			return expectedLandingFrame - frameCount;
		}
	}

	/// <summary>
	/// Draws nothing for an empty or reversed z range or a zero alpha. The fill is fully
	/// transparent and only the outline carries alpha; the property block is created once and
	/// reused.
	/// </summary>
	public void DrawEffect(float start, float end, Color color, float alpha)
	{
		if (!(end <= start) && !(alpha <= 0f))
		{
			if (footStepEffectColourProperties == null)
			{
				footStepEffectColourProperties = new MaterialPropertyBlock();
			}
			GlobalReferences instance = GlobalReferences.Instance;
			Color outlineColor = color;
			outlineColor.a = alpha;
			color.a = 0f;
			footStepEffectColourProperties.SetColor("_Color", color);
			footStepEffectColourProperties.SetColor("_OutlineColor", outlineColor);
			Vector3 pos = new Vector3(defaultX, 0.06298828f, start);
			Matrix4x4 matrix = Matrix4x4.TRS(pos, Quaternion.identity, new Vector3(0.25f, 1f, end - start));
			SceneRender.DrawMesh(instance.FootStepEffectMesh, matrix, instance.footEffectMaterial, (int)Layers.Player, null, 0, footStepEffectColourProperties, castShadows: false, receiveShadows: true);
		}
	}

	public void DrawFootStepEffect()
	{
		// Chasers and challenge opponents get no footprint.
		if (biPed.isChaser || biPed.isChallengeOpponent)
		{
			return;
		}
		if (footStepEffectPosition >= 0f && biPed.ground != null)
		{
			// Fades in over the first 0.15 s after landing; while lifted, the -1 time clamps to 0,
			// which hides the strip.
			float alpha = Mathf.InverseLerp(0f, 0.15f, attachedToGroundForTime);
			// Once the other foot, as currentFoot, starts dropping, this strip fades out over 0.15
			// s.
			if (biPed.currentFoot != this && biPed.currentFoot.firstNeededToTouchGroundAtTime >= 0f)
			{
				float time = Time.time - biPed.currentFoot.firstNeededToTouchGroundAtTime;
				alpha *= Mathf.InverseLerp(0.15f, 0f, time);
			}
			// This replaces the earlier fades: full alpha until 0.8 s after a crack death caused
			// by this foot, and zero from 1 s.
			if (biPed.deathType == BiPed.DeathType.Crack && biPed.footThatCausedDeath == this)
			{
				alpha = Mathf.InverseLerp(1f, 0.8f, biPed.unscaledTimeSinceDeath);
			}
			if (Game.Instance.playerFadeAmount > 0f)
			{
				alpha *= Utils.LinearInverse(Game.Instance.playerFadeAmount);
			}
			if (alpha > 0f)
			{
				Crack crack = biPed.ground.ClosestCrackAfterPosition(footStepEffectPosition);
				Color color = footStepEffectColor;
				// With no hole, the first draw spans the full length and the second has end <=
				// start, so it draws nothing. For example, a strip at z 2 with a hole from 2.1 to
				// 2.15 draws about 2 to 2.101 and 2.149 to 2.25.
				float holeStart = float.MaxValue;
				float holeEnd = float.MaxValue;
				if (crack != null)
				{
					Crack prevCrack = crack.prevCrack;
					bool isFilled = crack.crackType == Crack.CrackType.FILLED;
					if (!isFilled)
					{
						holeStart = crack.minPos + 1f / 1024f;
						holeEnd = crack.maxPos - 1f / 1024f;
					}
					bool noRedEffect = World.Instance.noRedStepEffect;
					// Red means the strip overlaps an open crack, or this is the current foot
					// still being lifted; otherwise the colour blends toward the combo-0 colour
					// over 0.2 s after the previous crack's loseComboAtTime.
					if (crack.IsOverlapping(footStepEffectPosition + footLength / 2f, footLength) && !isFilled && !noRedEffect)
					{
						color = Color.red;
					}
					else if (!biPed.hasGivenUpLiftingCurrentFoot && biPed.currentFoot == this && !noRedEffect)
					{
						color = Color.red;
					}
					else if (prevCrack != null && prevCrack.loseComboAtTime > 0f)
					{
						color = Color.Lerp(color, Game.Instance.GetColorForCombo(0), Mathf.InverseLerp(prevCrack.loseComboAtTime, prevCrack.loseComboAtTime + 0.2f, Time.time));
					}
				}
				if (!World.Instance.noStepEffects)
				{
					DrawEffect(footStepEffectPosition, Mathf.Min(footStepEffectPosition + footLength, holeStart), color, alpha);
					DrawEffect(holeEnd, footStepEffectPosition + footLength, color, alpha);
				}
			}
		}
	}

	/// <summary>
	/// Replays the lifted-foot motion on a copied pose, one fixed step at a time, until the lowest
	/// point is at or below 0.0625, and counts the steps in frameCount. The other foot's sole z is
	/// read once and held fixed, and the loop also stops if the sole position becomes invalid.
	/// </summary>
	public static FootTransform CalculateLanding(Foot foot)
	{
		FootTransform result = new FootTransform();
		result.position = foot.currentBasePosition;
		result.rotation = foot.currentRotation;
		result.scale = foot.currentScale;
		result.toeAnchor = foot.toeAnchor;
		result.heelAnchor = foot.heelAnchor;
		result.footLength = foot.footLength;
		Vector3 velocity = foot.currentVelocity;
		float dt = Time.fixedDeltaTime * foot.biPed.currentSpeedMultiplier;
		float z = foot.otherFoot.solePos.z;
		BiPed biPed = foot.biPed;
		float averageLegLength = foot.biPed.averageLegLength;
		Quaternion restRotation = foot.defaultRotation;
		bool landed = false;
		while (!landed && Utils.IsValidVector(result.solePos))
		{
			float spread = result.solePos.z - z;
			velocity.z *= GetFrictionChange(biPed.movementProperties.zFrictionWhenDroppingFoot, dt);
			velocity.y -= biPed.movementProperties.downSpeed * dt;
			Quaternion targetRotation = restRotation;
			// Normalized spread between the feet, clamped to ±1 so the tilt never exceeds
			// footAngleWhenFullyStretched.
			float t = Mathf.Clamp(spread / (averageLegLength * biPed.movementProperties.spreadLengthOfFullAngle), -1f, 1f);
			targetRotation *= Quaternion.AngleAxis((0f - biPed.movementProperties.footAngleWhenFullyStretched) * t, Vector3.right);
			result.rotation = Quaternion.Slerp(result.rotation, targetRotation, GetRotationChangeRate(dt));
			result.position += velocity * dt;
			float spreadAfterMove = result.solePos.z - z;
			// The same forward limit that ClampFrontFoot applies.
			if (spreadAfterMove >= averageLegLength * biPed.movementProperties.fullySpreadLength)
			{
				result.position.z += z + averageLegLength * biPed.movementProperties.fullySpreadLength - result.solePos.z;
			}
			if (result.lowestFootHeight <= 0.0625f)
			{
				// Snaps the lowest point to y 0.
				result.position.y -= result.lowestFootHeight;
				landed = true;
			}
			result.frameCount++;
		}
		return result;
	}

	/// <summary>
	/// The dt enters only through the exponent deltaTime*120.
	/// </summary>
	public static float GetRotationChangeRate(float deltaTime)
	{
		return Utils.LinearInverse(Mathf.Pow(Utils.LinearInverse(0.15f), deltaTime * 120f));
	}

	/// <summary>
	/// Rescales a per-fixed-step factor to another step length. For example, 0.9 over twice the
	/// fixed step gives 0.81; a step close to the fixed step returns the factor unchanged.
	/// </summary>
	public static float GetFrictionChange(float friction, float deltaTime)
	{
		if (Utils.IsAbout(deltaTime, Time.fixedDeltaTime, 0.0001f))
		{
			return friction;
		}
		return Mathf.Pow(friction, deltaTime / Time.fixedDeltaTime);
	}

	public Ground ground => biPed.ground;

	public void UpdateFoot()
	{
		float dt = Time.fixedDeltaTime * biPed.currentSpeedMultiplier;
		DrawDebug();
		Crack crack = null;
		// Motion runs only once stepping has started or while lifted; the footprint, scoring,
		// sounds and the rigidbody push below run on every call.
		if (biPed.HasStartedStepping || !isAttachedToGround)
		{
			if (doDebugPoints)
			{
				if (points.Count > 50)
				{
					points.RemoveAt(0);
				}
				if (heelPoints.Count > 50)
				{
					heelPoints.RemoveAt(0);
				}
				if (!Utils.IsAbout(Utils.GetLastElementOrDefault(points), tippyToePos, 0.001f))
				{
					points.Add(tippyToePos);
				}
				if (!Utils.IsAbout(Utils.GetLastElementOrDefault(heelPoints), heelPos, 0.001f))
				{
					heelPoints.Add(heelPos);
				}
			}
			float maxGroundedDistance = biPed.movementProperties.maxGroundedDistanceBetweenFeet;
			Vector3 basePositionBefore = __currentBasePosition;
			Vector3 toeBefore = tippyToePos;
			Vector3 heelBefore = heelPos;
			Vector3 soleBefore = solePos;
			Vector3 newBasePosition = basePositionBefore;
			speedVariance = Mathf.Lerp(speedVariance, desiredSpeedVariance, 0.03f);
			if (currentAcceleration > 0f)
			{
				// For example, with footSpeedVariance 1.2, a speedVariance of 1 scales both
				// acceleration and the speed cap by 1.2, and 0 leaves them unscaled.
				float speedVarianceScale = Mathf.Pow(biPed.movementProperties.footSpeedVariance, speedVariance);
				// The Min also lowers a speed that is already above the cap down to it.
				currentVelocity.z = Mathf.Min(currentVelocity.z + dt * currentAcceleration * speedVarianceScale, currentMaxSpeed * speedVarianceScale);
				currentAcceleration = 0f;
			}
			if (!isAttachedToGround)
			{
				if (needsToTouchGround)
				{
					if (firstNeededToTouchGroundAtTime < 0f)
					{
						solePosWhenLetGoOfFoot = soleBefore;
						firstNeededToTouchGroundAtTime = Time.time;
						FootTransform footTransform = CalculateLanding(this);
						expectedLandingSolePosition = footTransform.solePos;
						expectedLandingRotation = footTransform.rotation;
						if (shouldLandAtSamePositionAsOtherFoot && footTransform.position.z != basePositionBefore.z)
						{
							// Rescales forward speed by the ratio of the wanted travel to the
							// predicted travel, then predicts again. For example, if the other
							// foot is 0.2 ahead and the first prediction travels 0.4, speed is
							// halved. A prediction that does not move forward has no speed to
							// rescale and is kept.
							currentVelocity.z *= (otherFoot.currentBasePosition.z - basePositionBefore.z) / (footTransform.position.z - basePositionBefore.z);
							footTransform = CalculateLanding(this);
						}
						// Converts the predicted step count into an absolute frameCount.
						expectedLandingFrame = footTransform.frameCount + frameCount;
						if (biPed.ground != null)
						{
							Crack landingCrack = biPed.ground.CrackOverlapping(footTransform.solePos.z, footCollision);
							if (landingCrack != null)
							{
								isLikelyToLandOnCrack = true;
							}
						}
						if (doDebugPoints)
						{
							letGoPoints.Add(tippyToePos);
							letGoPoints.Add(heelPos);
							letGoPoints.Add(footTransform.toePos);
							letGoPoints.Add(footTransform.heelPos);
						}
					}
					// The drop starts only when the foot needs to touch ground; before that, a
					// lifted foot keeps its vertical speed.
					currentVelocity.y -= biPed.movementProperties.downSpeed * dt;
					currentAcceleration = 0f;
				}
				currentVelocity.z *= GetFrictionChange(biPed.movementProperties.zFrictionWhenDroppingFoot, dt);
				// Damps a foot that is too far ahead, ramping over 0.05 beyond the limit for y and
				// 0.15 for z. For example, with a limit of 0.5 and a distance of 0.525, y is
				// scaled by about 0.81 and z by about 0.89.
				if (distanceToOtherFoot > maxGroundedDistance)
				{
					currentVelocity.y *= Mathf.Pow(0.65f, Mathf.InverseLerp(maxGroundedDistance, maxGroundedDistance + 0.05f, distanceToOtherFoot));
					currentVelocity.z *= Mathf.Pow(0.5f, Mathf.InverseLerp(maxGroundedDistance, maxGroundedDistance + 0.15f, distanceToOtherFoot));
				}
			}
			else
			{
				currentVelocity *= GetFrictionChange(biPed.movementProperties.zFrictionWhenTouchingGround, dt);
			}
			Quaternion targetRotation = defaultRotation;
			float t = Mathf.Clamp(distanceToOtherFoot / (biPed.averageLegLength * biPed.movementProperties.spreadLengthOfFullAngle), -1f, 1f);
			if (isAttachedToGround)
			{
				// A planted front foot tilts only past the threshold, remapped to 0..1. A planted
				// back foot tilts only when the other foot is planted and t is below -0.5; for
				// example, -0.75 becomes -0.375.
				if (t > biPed.movementProperties.angleGroundedFootFromStretchepPercentage)
				{
					t = Mathf.InverseLerp(biPed.movementProperties.angleGroundedFootFromStretchepPercentage, 1f, t);
				}
				else if (t > 0f)
				{
					t = 0f;
				}
				else if (otherFoot.isAttachedToGround)
				{
					if (t > -0.5f)
					{
						t = 0f;
					}
					else
					{
						t *= Mathf.InverseLerp(-0.5f, -1f, t);
					}
				}
			}
			else if (lerpToExpectedGroundedPosition)
			{
				t = 0f;
			}
			targetRotation *= Quaternion.AngleAxis((0f - biPed.movementProperties.footAngleWhenFullyStretched) * t, Vector3.right);
			__currentRotation = Quaternion.Slerp(__currentRotation, targetRotation, GetRotationChangeRate(dt));
			if (isAttachedToGround)
			{
				// toeBefore predates the rotation step while tippyToePos already uses the new
				// rotation, which is how a rocking of the foot is detected.
				bool toeWasLower = toeBefore.y < heelBefore.y;
				bool toeIsLower = tippyToePos.y < heelPos.y;
				currentVelocity.y = 0f;
				Vector3 targetSole = soleBefore + currentVelocity * dt;
				targetSole.y = 0.0625f;
				if (IsStuckToGround)
				{
					// Pushes up and forward, or up and back when the stuck point is more than 0.1
					// ahead of the other sole.
					Vector3 stuckPushDirection = new Vector3(0f, 1f, 0.8f);
					if (stuckToGroundAtPos.z > otherFoot.solePos.z + 0.1f)
					{
						stuckPushDirection = new Vector3(0f, 0.8f, -0.4f);
					}
					if (stuckToGroundTimer > 0)
					{
						// Moves 25% toward the stuck point plus a push of up to 0.5 × force, which
						// shrinks as the timer nears 33. For example, at timer 11 the factor is
						// 0.333.
						targetSole = Vector3.Lerp(soleBefore, stuckToGroundAtPos + stuckPushDirection * Mathf.Lerp(0.5f, 0f, StuckPercentage()) * stuckToGroundForce, 0.25f);
					}
					else
					{
						targetSole = Vector3.Lerp(soleBefore, stuckToGroundAtPos, 0.25f);
					}
					stuckToGroundForce *= 0.85f;
				}
				// Offsets the base by the target minus the sole under the new rotation, so the
				// rotation pivots about the sole.
				newBasePosition += targetSole - solePos;
				__currentBasePosition = newBasePosition;
				Crack crackUnderFoot = null;
				if (ground != null)
				{
					crackUnderFoot = ground.CrackOverlapping(toeIsLower ? tippyToePos.z : heelPos.z, 0f);
				}
				// When nothing lies under the lower end, the whole sole width is checked again if
				// the foot rocked or is within 10° of rest; it is always checked for WEB cracks.
				bool recheckWholeSole = crackUnderFoot == null && (toeIsLower != toeWasLower || Quaternion.Angle(__currentRotation, defaultRotation) < 10f);
				recheckWholeSole |= crackUnderFoot != null && crackUnderFoot.crackType == Crack.CrackType.WEB;
				if (recheckWholeSole)
				{
					crackUnderFoot = ((ground != null) ? ground.CrackOverlapping(solePos.z, footCollision) : null);
				}
				if (crackUnderFoot != null && ground != null)
				{
					// A current foot that is still being lifted only flags slidOverCrack, and not
					// while stuck; any other foot reports the step to the crack.
					if (!biPed.hasGivenUpLiftingCurrentFoot && biPed.currentFoot == this)
					{
						if (!IsStuckToGround)
						{
							biPed.slidOverCrack = true;
						}
					}
					else
					{
						crackUnderFoot.SteppedOn(this);
					}
				}
			}
			else
			{
				Vector3 chaserCorrection = Vector3.zero;
				if (biPed.isChaser)
				{
					// Pulls a chaser's x back toward defaultX at twice the offset per second.
					float xOffset = defaultX - __currentBasePosition.x;
					chaserCorrection = Vector3.right * (xOffset * 2f);
				}
				newBasePosition += (chaserCorrection + currentVelocity) * dt;
				__currentBasePosition = newBasePosition;
				ClampFrontFoot();
				if (needsToTouchGround)
				{
					if (lerpToExpectedGroundedPosition)
					{
						// Progress of the descent from the let-go height to ground height drives
						// the z steering.
						float t2 = Mathf.InverseLerp(solePosWhenLetGoOfFoot.y, 0.0625f, solePos.y);
						float landingZ = Mathf.Lerp(solePosWhenLetGoOfFoot.z, expectedLandingSolePosition.z, t2);
						newBasePosition.z += landingZ - solePos.z;
						__currentBasePosition = newBasePosition;
					}
					if (lowestFootHeight <= 0.0625f)
					{
						desiredYPos = 0.0625f;
						currentVelocity.y = 0f;
						if (biPed.hasGivenUpLiftingCurrentFoot)
						{
							currentVelocity.z = 0f;
						}
						else
						{
							// The friction factor is applied here without dt scaling.
							currentVelocity *= biPed.movementProperties.zFrictionWhenTouchingGround;
						}
						// A fallen foot stops dropping but never attaches.
						if (!hasFallenOver)
						{
							isAttachedToGround = true;
							if (shouldLandAtSamePositionAsOtherFoot)
							{
								newBasePosition.z += otherFoot.solePos.z - solePos.z;
								__currentBasePosition = newBasePosition;
							}
							float position = (heelIsLower ? heelPos.z : tippyToePos.z);
							// This crack is kept only for this call, so world paver sounds can
							// apply only on the landing step.
							crack = ((ground != null) ? ground.FurthestCrackBeforePosition(position) : null);
							footStepEffectPosition = solePos.z - footLength * 0.5f;
							footStepEffectColor = Game.Instance.GetColorForCombo(0);
						}
						needsToTouchGround = false;
					}
				}
				if (desiredYPos >= 0f)
				{
					// Puts the lowest point at the requested height and turns the vertical move
					// into velocity, clamped so it is never upward.
					newBasePosition.y += desiredYPos - lowestFootHeight;
					desiredYPos = -1f;
					currentVelocity.y = Mathf.Min(0f, (newBasePosition.y - basePositionBefore.y) / dt);
				}
			}
			// ClampFrontFoot runs again because landing and height changes can move z past the
			// limit.
			__currentBasePosition = newBasePosition;
			ClampFrontFoot();
		}
		if (isAttachedToGround && footStepEffectPosition >= 0f)
		{
			footStepEffectPosition = solePos.z - footLength * 0.5f;
		}
		// Each landing is scored once, and only after this foot stops being the foot that is being
		// lifted.
		if (!hasClaimedScoreForLastStep && ground != null && isAttachedToGround && (biPed.hasGivenUpLiftingCurrentFoot || biPed.currentFoot != this))
		{
			hasClaimedScoreForLastStep = true;
			float lowerEndZ = ((tippyToePos.y < heelPos.y) ? tippyToePos.z : heelPos.z);
			Crack steppedCrack = ((ground != null) ? ground.FurthestCrackBeforePosition(lowerEndZ) : null);
			// A sole past the hole centre of a following WEB crack is credited to that crack.
			if (steppedCrack != null && steppedCrack.nextCrack != null && steppedCrack.nextCrack.crackType == Crack.CrackType.WEB && solePos.z > steppedCrack.nextCrack.centerOfCrackHole.z)
			{
				steppedCrack = steppedCrack.nextCrack;
			}
			if (steppedCrack != null)
			{
				steppedCrack.SteppedInBetween(this);
				footStepEffectColor = steppedCrack.currentComboColor;
				// Clearing the force makes CalculateStartingFootHeight return 0.
				stuckToGroundForce = 0f;
			}
		}
		if (isAttachedToGround)
		{
			// Within 5° of rest, heel and toe sounds can both play in the same update.
			bool onlyToeOrHeelClose = Quaternion.Angle(__currentRotation, defaultRotation) < 5f;
			LegsSliceProperties properties = biPed.properties;
			CharacterSlice matchingSlice = biPed.GetMatchingSlice(1);
			BodySliceProperties bodySliceProperties = null;
			if (matchingSlice != null)
			{
				bodySliceProperties = matchingSlice.properties as BodySliceProperties;
			}
			if (properties != null)
			{
				if (!biPed.isBystander)
				{
					// Bystanders skip preloading but still play sounds below.
					if (properties.allowWorldOverrideSounds && crack != null && World.Instance.paverSounds.HasCustom(crack))
					{
						World.Instance.paverSounds.Preload(crack);
					}
					else
					{
						if (bodySliceProperties != null)
						{
							RandomSoundCollectionHelper.PreloadNextClip(bodySliceProperties.overrideHeelStepSounds);
							RandomSoundCollectionHelper.PreloadNextClip(bodySliceProperties.overrideToeStepSounds);
						}
						RandomSoundCollectionHelper.PreloadNextClip(properties.heelStepSounds);
						RandomSoundCollectionHelper.PreloadNextClip(properties.toeStepSounds);
						RandomSoundCollectionHelper.PreloadNextClip(properties.specificRightHeelStepSounds);
						RandomSoundCollectionHelper.PreloadNextClip(properties.specificRightToeStepSounds);
					}
				}
				// Each sound plays once per landing. A rest x above 0 selects the right-side sets
				// when they exist.
				if (!hasPlayedHeelSound && (heelIsLower || onlyToeOrHeelClose))
				{
					RandomSoundCollection heelSounds = null;
					if (properties.allowWorldOverrideSounds && crack != null && World.Instance.paverSounds.HasCustom(crack))
					{
						World.Instance.paverSounds.PlayHeel(crack);
					}
					else if (bodySliceProperties != null && bodySliceProperties.overrideHeelStepSounds != null)
					{
						heelSounds = bodySliceProperties.overrideHeelStepSounds;
					}
					else if (bodyContainer.initialPosition.x > 0f && properties.specificRightHeelStepSounds != null)
					{
						heelSounds = properties.specificRightHeelStepSounds;
					}
					else
					{
						heelSounds = properties.heelStepSounds;
					}
					if (heelSounds != null)
					{
						RandomSoundCollectionHelper.PlayNextSound(heelSounds, AudioMixerType.Foley);
					}
					hasPlayedHeelSound = true;
				}
				if (!hasPlayedToeSound && (!heelIsLower || onlyToeOrHeelClose))
				{
					RandomSoundCollection toeSounds = null;
					if (properties.allowWorldOverrideSounds && crack != null && World.Instance.paverSounds.HasCustom(crack))
					{
						World.Instance.paverSounds.PlayToe(crack);
					}
					else if (bodySliceProperties != null && bodySliceProperties.overrideToeStepSounds != null)
					{
						toeSounds = bodySliceProperties.overrideToeStepSounds;
					}
					else if (bodyContainer.initialPosition.x > 0f && properties.specificRightToeStepSounds != null)
					{
						toeSounds = properties.specificRightToeStepSounds;
					}
					else
					{
						toeSounds = properties.toeStepSounds;
					}
					if (toeSounds != null)
					{
						RandomSoundCollectionHelper.PlayNextSound(toeSounds, AudioMixerType.Foley);
					}
					hasPlayedToeSound = true;
				}
			}
		}
		// The cached pose is pushed to the rigidbody on every call, even when no motion ran.
		footBody.MoveRotation(currentRotation);
		footBody.MovePosition(currentBasePosition);
		if (biPed.HasStartedStepping)
		{
			frameCount++;
		}
	}

	/// <summary>
	/// Moves only the front foot back along z. For example, with leg length 1, fullySpreadLength
	/// 0.6, the other sole at z 2 and this sole at 2.7, this foot moves back to 2.6.
	/// </summary>
	private void ClampFrontFoot()
	{
		float spread = solePos.z - otherFoot.solePos.z;
		float maxSpread = biPed.averageLegLength * biPed.movementProperties.fullySpreadLength;
		if (spread >= maxSpread)
		{
			__currentBasePosition.z += otherFoot.solePos.z + maxSpread - solePos.z;
		}
	}

	public void DrawDebug()
	{
		if (!doDebugPoints)
		{
			return;
		}
		for (int i = 0; i < points.Count - 1; i++)
		{
			Debug.DrawLine(points[i], points[i + 1]);
		}
		for (int j = 0; j < heelPoints.Count - 1; j++)
		{
			Debug.DrawLine(heelPoints[j], heelPoints[j + 1], Color.blue);
		}
		for (int k = 0; k < letGoPoints.Count; k++)
		{
			// In add order the entries alternate toe and heel, so even indices are drawn white and
			// odd ones blue.
			Debug.DrawRay(letGoPoints[k], Vector3.up * 0.5f, ((k & 1) == 1) ? Color.blue : Color.white);
		}
	}

	/// <summary>
	/// Rotates while keeping the lower end's sole point fixed and at or above y 0. The base is
	/// rebuilt so that the end that is lower after rotating sits half a foot from that sole point
	/// along z.
	/// </summary>
	public void ChangeRotationButKeepAnchoredToGround(Quaternion newRotation)
	{
		Vector3 toeBefore = tippyToePos;
		Vector3 heelBefore = heelPos;
		currentRotation = newRotation;
		Vector3 sole;
		Vector3 halfFoot = Vector3.forward * footLength * 0.5f;
		if (toeBefore.y <= heelBefore.y)
		{
			sole = toeBefore - halfFoot;
		}
		else
		{
			sole = heelBefore + halfFoot;
		}
		if (sole.y < 0f)
		{
			sole.y = 0f;
		}
		if (tippyToePos.y < heelPos.y)
		{
			currentBasePosition = sole + halfFoot - Vector3.Scale(__currentRotation * toeAnchor, currentScale);
		}
		else
		{
			currentBasePosition = sole - halfFoot - Vector3.Scale(__currentRotation * heelAnchor, currentScale);
		}
	}

	/// <summary>
	/// Records the crack, the duration and the current sole as the anchor, and starts with no
	/// force.
	/// </summary>
	public void StickToGround(Crack crack, int time)
	{
		stuckToGroundCrack = crack;
		stuckToGroundTimer = time;
		stuckToGroundForce = 0f;
		stuckToGroundAtPos = solePos;
	}

	public void ResetStuckTime(int time)
	{
		stuckToGroundTimer = time;
	}

	public bool IsStuckToGround => stuckToGroundTimer > 0f;

	/// <summary>
	/// Returns 1 at a timer of 33 and more above that.
	/// </summary>
	public float StuckPercentage()
	{
		return stuckToGroundTimer / 33f;
	}

	/// <summary>
	/// Each call counts down one step. At zero or below, it notifies the crack once, clears it and
	/// returns true; otherwise it adds force and returns false.
	/// </summary>
	public bool CanUnstick(float force)
	{
		stuckToGroundTimer--;
		if (stuckToGroundTimer <= 0)
		{
			if (stuckToGroundCrack != null)
			{
				stuckToGroundCrack.SteppedOff(this);
				stuckToGroundCrack = null;
			}
			return true;
		}
		stuckToGroundForce += force;
		return false;
	}

	/// <summary>
	/// Uses the same push magnitude as the stuck push in UpdateFoot.
	/// </summary>
	public float CalculateStartingFootHeight()
	{
		if (stuckToGroundForce > 0f)
		{
			return Mathf.Lerp(0.5f, 0f, stuckToGroundTimer / 33f) * stuckToGroundForce;
		}
		return 0f;
	}

	/// <summary>
	/// A copyable pose for landing prediction whose formulas match Foot's TransformPoint, solePos
	/// and lowestFootHeight; frameCount starts at 0.
	/// </summary>
	public struct FootTransform
	{
		public Quaternion rotation;

		public Vector3 position;

		public Vector3 scale;

		public Vector3 heelAnchor;

		public Vector3 toeAnchor;

		public float footLength;

		public int frameCount;

		public Vector3 toePos => TransformPoint(toeAnchor);

		public Vector3 heelPos => TransformPoint(heelAnchor);

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(point, scale);
		}

		public Vector3 solePos
		{
			get
			{
				Vector3 heel = heelPos;
				Vector3 toe = toePos;
				if (toe.y <= heel.y)
				{
					return toe - Vector3.forward * footLength * 0.5f;
				}
				return heel + Vector3.forward * footLength * 0.5f;
			}
		}

		public float lowestFootHeight => Mathf.Min(toePos.y, heelPos.y);
	}
}
