// Stand-in for UnityStandardAssets.Vehicles.Car.CarController: no wheels and no physics. Each Move
// drives the car on the ground as plain kinematics: the throttle speeds it up along its forward,
// the brake (a negative footbrake) and the handbrake slow it to a stop, and the steering turns it
// as a car with a 25 degree lock on a wheelbase of 1 would. The speed is read back from the
// body's velocity, so what the car's own code does to that velocity counts.
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
	public class CarController : MonoBehaviour
	{
		const float Acceleration = 10f;
		const float Braking = 20f;
		const float MaximumSteerAngle = 25f;
		const float WheelBase = 1f;

		public float SteerInput { get; private set; }
		public float AccelInput { get; private set; }
		public float BrakeInput { get; private set; }
		public float HandbrakeInput { get; private set; }

		public Vector3 FrontAxisCenter { get { return transform.position; } }

		Rigidbody m_body;

		void Awake()
		{
			m_body = GetComponent<Rigidbody>();
		}

		public void Move(float steering, float accel, float footbrake, float handbrake)
		{
			SteerInput = Mathf.Clamp(steering, -1f, 1f);
			AccelInput = Mathf.Clamp(accel, 0f, 1f);
			BrakeInput = -Mathf.Clamp(footbrake, -1f, 0f);
			HandbrakeInput = Mathf.Clamp(handbrake, 0f, 1f);

			float dt = Time.fixedDeltaTime;
			float speed = Mathf.Max(0f, Vector3.Dot(m_body.velocity, transform.forward));
			speed += AccelInput * Acceleration * dt;
			speed = Mathf.MoveTowards(speed, 0f, (BrakeInput + HandbrakeInput) * Braking * dt);
			float turnDegrees = speed * Mathf.Tan(SteerInput * MaximumSteerAngle * Mathf.Deg2Rad) / WheelBase * Mathf.Rad2Deg * dt;
			m_body.rotation = Quaternion.AngleAxis(turnDegrees, Vector3.up) * m_body.rotation;
			m_body.velocity = transform.forward * speed;
			m_body.position += m_body.velocity * dt;
		}

		public void ResetCar()
		{
			SteerInput = AccelInput = BrakeInput = HandbrakeInput = 0;
		}
	}
}
