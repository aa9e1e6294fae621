/*
 * On enable, turns off gravity and fires the body at the player's head with an impulse; the first
 * collision turns gravity back on.
 */
using UnityEngine;

public class LaunchAtPlayer : MonoBehaviour
{
	public float force;
	Rigidbody rb;

	void OnEnable()
	{
		if(rb == null)
		{
			rb = GetComponent<Rigidbody>();
		}

		if(rb != null && BiPed.Instance != null)
		{
			rb.useGravity = false;
			rb.AddForce((BiPed.Instance.headCenter - transform.position).normalized * force, ForceMode.Impulse);
		}
	}

	void OnCollisionEnter(Collision col)
	{
		if(rb != null)
		{
			rb.useGravity = true;
		}
	}
}
