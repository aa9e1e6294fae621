using UnityEngine;

public class KeepAboveInFrontFoot : MonoBehaviour
{
	public float heightAboveFoot;

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(BiPed.Instance != null)
		{
			Foot f = BiPed.Instance.inFrontFoot;
			if(f != null)
			{
				transform.position = f.transform.position + Vector3.up * heightAboveFoot;
			}
		}
	}

	/// <summary>
	/// Snaps into place as soon as it is enabled, instead of waiting for the next frame.
	/// </summary>
	void OnEnable()
	{
		Update();
	}
}
