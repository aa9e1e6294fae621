using UnityEngine;

public class FaceTowardsTheLight : MonoBehaviour
{
	UnityEngine.Light m_light;
	// Use this for initialization
	void Start ()
	{
		// Uses the first Light found at start; lights added later are ignored.
		m_light = UnityEngine.Object.FindObjectOfType<UnityEngine.Light>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		transform.rotation = m_light.transform.rotation;
	}
}
