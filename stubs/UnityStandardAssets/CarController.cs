// Stand-in for UnityStandardAssets.Vehicles.Car.CarController: keeps the driving inputs given to Move; drives no wheels.
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
	public class CarController : MonoBehaviour
	{
		public float SteerInput { get; private set; }
		public float AccelInput { get; private set; }
		public float BrakeInput { get; private set; }
		public float HandbrakeInput { get; private set; }

		public Vector3 FrontAxisCenter { get { return transform.position; } }

		public void Move(float steering, float accel, float footbrake, float handbrake)
		{
			SteerInput = steering;
			AccelInput = accel;
			BrakeInput = footbrake;
			HandbrakeInput = handbrake;
		}

		public void ResetCar()
		{
			SteerInput = AccelInput = BrakeInput = HandbrakeInput = 0;
		}
	}
}
