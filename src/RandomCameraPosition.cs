/*
 * Stores camera position bounds, default and chosen positions and a gameplay rotation offset; the
 * crack lookup returns zero and LateUpdate returns at once.
 */
using UnityEngine;

public class RandomCameraPosition : MonoBehaviour
{
	public Vector3 min;
	public Vector3 max;
	public Vector3 defaultPosition = Vector3.zero;
	public Vector3 chosenPosition = Vector3.zero;
	int moveCameraAgainWhenBipedReachesCrack;
	public Quaternion gameplayRotationOffset;
	LagToTransform camTarget;
	
	void Start()
	{
	}
	
	int GetCurrentCrackNumber()
	{
		return 0;
	}

	void LateUpdate()
	{
		return;
	}
}
