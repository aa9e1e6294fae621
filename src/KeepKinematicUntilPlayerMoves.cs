/*
 * Holds a rigidbody raised and kinematic, lowers it once the player starts stepping, then hands it
 * to physics.
 */
using UnityEngine;

public class KeepKinematicUntilPlayerMoves : MonoBehaviour
{
	Rigidbody body;
	public float moveDownAmount;
	public float moveDownOverTime;

	Vector3 startingPosition;
	float timeSinceStartedMoving = -1; //-1 for not moving, else time

	// Use this for initialization
	void Start ()
	{
		body = GetComponent<Rigidbody>();
		body.isKinematic = true;
		startingPosition = transform.position;
		transform.position = startingPosition + Vector3.up * moveDownAmount;
	}
	
	void FixedUpdate()
	{
		if(timeSinceStartedMoving < 0 && Game.Instance.HasPlayerStartedStepping)
		{
			timeSinceStartedMoving = 0;
		}

		if(timeSinceStartedMoving >= 0)
		{
			timeSinceStartedMoving += Time.deltaTime;
		}

		body.isKinematic = timeSinceStartedMoving < moveDownOverTime;
		if(body.isKinematic)
		{
			// InverseLerp gives 1 while the timer is -1 or 0 and falls to 0 at moveDownOverTime,
			// when the body stops being kinematic.
			body.MovePosition(startingPosition + Vector3.up * Game.GetDistanceForTimeHalf(Mathf.InverseLerp(moveDownOverTime, 0, timeSinceStartedMoving)) * moveDownAmount); //move from moveDownAmount to 0
		}
	}
}
