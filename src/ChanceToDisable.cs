/*
 * On Start, deactivates its GameObject with probability chance.
 */
using UnityEngine;

public	class ChanceToDisable:MonoBehaviour
{

	public float chance = 0.5f;

	void Start()
	{
		if(Random.Range(0f, 1f) < chance)
			gameObject.SetActive(false);
	}

	void Update()
	{

	}
}
