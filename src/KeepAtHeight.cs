/*
 * Each physics step, measures how far below height y the object sits.
 */
using UnityEngine;

public class KeepAtHeight : MonoBehaviour
{
	public float y;
	public float amount = 10f;

	// Use this for initialization
	void Start ()
	{
	}
	
	void FixedUpdate()
	{
		float height = y - transform.position.y;
		if(height > 0)
		{
		}
	}
}
