/*
 * Drives an AI car along a fixed route: a side road that reaches the main road through a crossing,
 * and then the main road itself at x = MainRoadXPos. FixedUpdate picks a target line and heading
 * for the current leg, turns them into steering and throttle for the CarController, and removes
 * the car once it leaves play. Trigger and collision callbacks set flags (car ahead, corpse ahead,
 * player hit) that FixedUpdate reads and then clears. OnEnable resets the per-run state, so a
 * re-enabled car starts again from its new position.
 */
using UnityEngine;
using UnityStandardAssets.Vehicles.Car;

public class Car : MonoBehaviour
{
	public float speed;
	public float rotationalCorrection = 10;
	public float dontMoveUntillPlayerIsWithinZDistance;
	public float stopAtCrossingForPlayerForTime = 5;
	public bool hasDecidedToCrossCrossing{ get; set;}

	private bool didHitPlayer = false;
	private bool didKillPlayer = false;
	private Rigidbody body;
	private Vector3 startingForwardDirection;
	private Quaternion startingRotation;
	private const float crossingHaltPosition = -4;
	public const float MainRoadXPos = 3;
	[System.NonSerialized]
	public bool isOnMainRoad = false;
	private float hasStoppedAtCrossingForPlayerForTime = 0;
	public const float TurningCircle = 2;
	private CarController m_controller;
	private Car stuckBehindCar;
	private bool isBehindPlayerCorpse = false;
	private float timeStuckAtLowSpeed;
	private float timeStuckBehindCar;
	private bool wasMoving = false;
	
	void Awake()
	{
		body = GetComponent<Rigidbody>();
		m_controller = GetComponent<CarController>();
		// Depenetration speed stays very low until the first physics step; after that FixedUpdate
		// sets it to 0.1 on every step.
		body.maxDepenetrationVelocity = 0.005f;
	}

	void OnEnable()
	{
		stuckBehindCar = null;
		didHitPlayer = false;
		didKillPlayer = false;
		hasDecidedToCrossCrossing = false;
		wasMoving = false;
		// A car enabled right of x = 0.5 starts on the main road and skips the side-road and
		// crossing logic.
		isOnMainRoad = transform.position.x > 0.5f;
		hasStoppedAtCrossingForPlayerForTime = 0;
		body.rotation = transform.rotation;
		body.position = transform.position;
		body.velocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
		capsizedTime = 0;
		timeStuckAtLowSpeed = 0;
		m_controller.ResetCar();
	}

    void OnDisable() {
		stuckBehindCar = null;
	}
	
	void OnCollisionEnter(Collision collision)
	{
		// Only the player and corpse layers count. The player dies only if the biped judges this
		// collider fatal and FallOver succeeds; the recorded hit point is the mean of all contact
		// points.
		if(collision.gameObject.layer == Layers.Player.Index || collision.gameObject.layer == Layers.PlayerCorpse.Index)
		{
			didHitPlayer = true;
			BiPed biped = BiPed.Instance;
			if(biped != null && biped.ShouldCharacterDieIfColliderIsHitByCar(collision.collider) && biped.FallOver(BiPed.DeathType.HitByCar, null))
			{
				Vector3 wasHitByCarAtPoint = Vector3.zero;
				foreach(ContactPoint p in collision.contacts)
				{
					wasHitByCarAtPoint += p.point;
				}
				wasHitByCarAtPoint *= 1.0f / collision.contacts.Length;
				biped.wasHitByCarAtPoint = wasHitByCarAtPoint;
				
				didKillPlayer = true;
				
			}
			// Once the biped has fallen, every body part is made non-kinematic so the car can push
			// the ragdoll, and accelerateForNextNumberOfFrames is set to 0.
			if(biped != null && biped.hasFallenOver)
			{
				foreach(CharacterRigidbody rb in biped.allBodies)
				{
					rb.isKinematic = false;
				}
				biped.accelerateForNextNumberOfFrames = 0;
			}
		}
	}

	void OnTriggerEnter(Collider col)
	{
		if(col.gameObject.layer == Layers.PlayerCorpse.Index)
		{
			didHitPlayer = true;
		}
	}

	/// <summary>
	/// stuckBehindCar and isBehindPlayerCorpse are cleared at the end of every FixedUpdate, so they
	/// stay set only while trigger overlaps keep being reported.
	/// </summary>
	void OnTriggerStay(Collider col)
	{
		if(col.tag == "Car")
		{
			Car car = col.GetComponentInParent<Car>();
			if(car != null)
			{
				stuckBehindCar = car;
			}
		}
		if(col.gameObject.layer == Layers.PlayerCorpse.Index)
		{
			isBehindPlayerCorpse = true;
		}
	}

	/// <summary>
	/// Walks the children from last to first, so removing a child cannot shift the index of one not
	/// yet visited.
	/// </summary>
	public static void RemoveAllCars()
	{
		Transform carsRoot = Game.Instance.carsRoot;
		for(int i = carsRoot.childCount - 1; i >= 0; --i)
		{
			Utils.DestroyObject(carsRoot.GetChild(i), true);
		}
	}

	float capsizedTime = 0;
	float nextRumbleTime = 0;
	void FixedUpdate()
	{
		body.maxDepenetrationVelocity = 0.1f;
		body.maxAngularVelocity = 3.5f;
		if(!Game.Instance.HasPlayerDied)
			didHitPlayer = false;
		// transform.up.y below 0.7 means a tilt of more than about 46 degrees; a main-road car
		// tilted like this for over 5 s is removed.
		if(transform.up.y < 0.7f)
		{
			capsizedTime += Time.deltaTime;
		}
		else
		{
			capsizedTime = 0;
		}
		// The timer starts at a random value from 0 to 0.25 and climbs by 5 per second, so a
		// downward impulse hits the front axle every 0.15 to 0.2 s.
		nextRumbleTime += Time.deltaTime * 5;
		if(nextRumbleTime > 1)
		{
			nextRumbleTime = UnityEngine.Random.Range(0.0f, 0.25f);
			body.AddForceAtPosition(Vector3.down * 250 * Utils.RandomScalar(1.5f), m_controller.FrontAxisCenter, ForceMode.Impulse);
		}
		const float endOfCrossingPos = -4;
		bool motorEnabled = false;
		float steering = 0;
		float throttle = 0;
		float topSpeed = 0;
		Vector3 positionOnTrack;
		// When two cars each report the other as blocking, this car clears the other's reference,
		// so only one of the pair waits.
		if(stuckBehindCar != null && stuckBehindCar.stuckBehindCar == this)
			stuckBehindCar.stuckBehindCar = null;
		if(stuckBehindCar)
		{
			timeStuckBehindCar += Time.deltaTime;
		}
		else
		{
			timeStuckBehindCar = 0;
		}
		Vector3 currentPosition = m_controller.FrontAxisCenter;
		currentPosition.y = 0;
		positionOnTrack = currentPosition;
		Vector3 desiredDirection = Vector3.forward;
		if(!isOnMainRoad)
		{
			float closestRoadTurn = -25.5f;
			// Side roads repeat every LengthPerChunk along z, each 8 past the start of its chunk;
			// for example, if LengthPerChunk were 20, a car at z = 47 would use z = 48.
			float closestStraightAhead = Mathf.Floor(currentPosition.z / Game.LengthPerChunk) * Game.LengthPerChunk + 8;
			topSpeed = 8;
			positionOnTrack = currentPosition;
			positionOnTrack.z = closestStraightAhead;
			desiredDirection = Vector3.right;
			const float turnDist = 1.0f + 1;
			Vector3 distToJustPassOftenRoad = new Vector3(1, 0, closestStraightAhead + turnDist);
			const float roadTurnDist = 2;
			Vector3 pastTurnedRoadDist = new Vector3(closestRoadTurn + roadTurnDist, 0, closestStraightAhead + roadTurnDist);
			// Left of x = -23.5 the car is on the approach leg at x = -25.5 heading -z. Within 2
			// of the corner it follows a radius-2 arc around (-23.5, 0, road z + 2) toward +x.
			if(currentPosition.x < pastTurnedRoadDist.x)
			{
				positionOnTrack = currentPosition;
				positionOnTrack.x = closestRoadTurn;
				desiredDirection = Vector3.back;
				if(currentPosition.z < pastTurnedRoadDist.z)
				{
					Vector3 diff = (currentPosition - pastTurnedRoadDist).normalized;
					positionOnTrack = pastTurnedRoadDist + diff * roadTurnDist;
					desiredDirection = Vector3.Cross(diff, Vector3.up);
				}
				else
				{
					// The straight approach leg runs at 6 instead of 8.
					topSpeed *= 0.75f;
				}
			}
			else if(currentPosition.x >= endOfCrossingPos)
			{
				// From x = -4 onward the car waits at the crossing until it decides to go. That
				// decision holds until OnEnable resets it.
				if(!hasDecidedToCrossCrossing)
				{
					//hold car still at crossing
					body.velocity *= Mathf.Pow(0.98f, Time.fixedDeltaTime * 120.0f);
					topSpeed = 0;

					//decide whether to cross
					bool shouldNotCrossCrossing = false;
					// Any other car under the same parent that is right of x = 0.5 and between 16
					// behind and 4 ahead in z blocks the crossing. For example, a car 10 behind
					// (zDiff -10) blocks, while one 5 ahead does not.
					foreach(Transform c in For.EachChildTransform(transform.parent))
					{
						if(c != transform)
						{
							Vector3 otherPos = c.position;
							if(otherPos.x > 0.5f)
							{
								float zDiff = otherPos.z - transform.position.z;
								if(zDiff > -16 && zDiff < 4)
								{
									shouldNotCrossCrossing = true;
								}
							}
						}
					}

					// The car waits while the player's feet are within 2 of this road's z, but
					// only for stopAtCrossingForPlayerForTime in total. The timer resets only in
					// OnEnable, so after 5 s by default the player no longer holds the car.
					if(BiPed.Instance != null && BiPed.Instance.AreFeetWithinRegion(closestStraightAhead - 2, closestStraightAhead + 2))
					{
						hasStoppedAtCrossingForPlayerForTime += Time.deltaTime;
						if(hasStoppedAtCrossingForPlayerForTime < stopAtCrossingForPlayerForTime)
						{
							shouldNotCrossCrossing = true;
						}
					}

					if(Game.Instance.menuState != MenuState.Gameplay)
					{
						shouldNotCrossCrossing = true;
					}

					if(!shouldNotCrossCrossing)
					{
						hasDecidedToCrossCrossing = true;						
					}
				}
				else if(currentPosition.x > distToJustPassOftenRoad.x)
				{
					// Past x = 1 the car follows a radius-2 arc around (1, 0, road z + 2) toward
					// +z, and once its z passes that centre it switches to the main road.
					if(currentPosition.z > distToJustPassOftenRoad.z)
					{
						isOnMainRoad = true;
					}
					else
					{
						Vector3 diff = (currentPosition - distToJustPassOftenRoad).normalized;
						positionOnTrack = distToJustPassOftenRoad + diff * turnDist;
						desiredDirection = Vector3.Cross(diff, Vector3.up);
					}
				}
			}
		}
		// On the main road the car follows x = 3 toward +z with a top speed of 13.
		if (isOnMainRoad)
		{
			topSpeed = 13;
			positionOnTrack = currentPosition;
			positionOnTrack.x = MainRoadXPos;
			desiredDirection = Vector3.forward;
		}
		Vector3 trackRight = Vector3.Cross(desiredDirection, Vector3.down);
		
		float rot = Mathf.Atan2(transform.forward.z, transform.forward.x) * Mathf.Rad2Deg;
		float angleToTrack = Mathf.Atan2(desiredDirection.z, desiredDirection.x) * Mathf.Rad2Deg;
		float origAngleToTrack = angleToTrack;
		float projection = Vector3.Dot(trackRight, currentPosition - positionOnTrack);
		// The offset along trackRight adds 8 degrees per unit, capped at ±20, to the target
		// heading. Steering is the remaining heading error over 25 degrees, clamped to ±1. For
		// example, a car on heading but 1 unit along trackRight gets an error of -8 degrees and
		// steering -0.32.
		angleToTrack += Mathf.Clamp(projection * 8, -20, 20);
		float angleToRot = Mathf.DeltaAngle(angleToTrack, rot);
		steering = angleToRot / 25;
		steering = Mathf.Clamp(steering, -1, 1);

		// The car stops behind a corpse, at the crossing (topSpeed 0), or while it has been
		// behind a car for under 3 s. After 3 s it drives on regardless.
		if(isBehindPlayerCorpse || (stuckBehindCar != null && timeStuckBehindCar < 3) || topSpeed <= 0)
		{
			motorEnabled = false;
			topSpeed = 0;
			throttle = 0;
		}
		else
		{
			motorEnabled = true;
			// dot is 1 within 5 degrees of the track heading and 0 beyond 50. At 0, the throttle
			// halves and top speed drops to 60 %.
			float dot = Mathf.InverseLerp(50, 5, Utils.Abs(Mathf.DeltaAngle(origAngleToTrack, rot)));
			throttle = 1;
			throttle *= 0.5f + 0.5f * dot;
			topSpeed *= 0.6f + 0.4f * dot;
		}
		Vector3 vel = body.velocity;
		vel.y = 0;
		float currentSpeed = vel.magnitude;
		// Throttle scales with the speed shortfall, e.g. top speed 13 at speed 10 with dot 1 gives
		// 0.9; above top speed it turns negative.
		throttle *= (topSpeed - currentSpeed) * 0.3f;

		// When the car should move but is almost still, full throttle and a forward push are
		// applied in the second half of each 4 s window (2 to 4 s, 6 to 8 s, and so on).
		if(topSpeed > 2 && currentSpeed < 0.2f)
		{
			timeStuckAtLowSpeed += Time.deltaTime;
			if(timeStuckAtLowSpeed % 4 > 2)
			{
				throttle = 1;
				body.AddRelativeForce(Vector3.forward * 100);
			}
		}
		else
		{
			timeStuckAtLowSpeed = 0;
		}
		
		// The last argument is 1 while the motor is disabled and 0 otherwise.
		m_controller.Move(steering, throttle, throttle, motorEnabled ? 0 : 1);
		// Every car is removed once levelBackAmount reaches 0.9. Main-road cars are also removed
		// when more than 20 past the camera in z, below y = -1, capsized for 5 s or stuck for 10
		// s.
		bool didReachCliff = Game.Instance.levelBackAmount >= 0.9f;
		if(isOnMainRoad)
		{
			if(transform.position.z > MainCamera.InstancePos.z + 20 || transform.position.y < -1 || capsizedTime > 5 || timeStuckAtLowSpeed > 10)
			{
				didReachCliff = true;
			}
		}
		if(didReachCliff)
		{
			Utils.DestroyObject(gameObject, true);
		}
		stuckBehindCar = null;
		isBehindPlayerCorpse = false;
	}
}
