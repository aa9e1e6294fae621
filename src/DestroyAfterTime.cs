/*
 * Destroys its object after afterTime seconds of scaled time while it is enabled; disabling or
 * re-enabling restarts the count.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
	public float afterTime = 3.0f;
	float time = 0;

    void OnEnable()
    {
        time = 0;
    }

    void OnDisable()
    {
        time = 0;
    }
	// Update is called once per frame
	void Update ()
	{
		time += Time.deltaTime;
		if (time >= afterTime)
		{
			time = 0.0f;
			Utils.DestroyObject (gameObject, true);
        }
	}
}
