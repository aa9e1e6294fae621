/*
 * Keeps this object's camera matching the main camera: it copies field of view, clip planes and
 * the full transform every Update, and again in OnPreCull just before culling. Each part is
 * skipped when its source or target is missing.
 */
using UnityEngine;

public class CopyMainCamera : MonoBehaviour 
{
	void CopySettings()
	{
		Transform main = MainCamera.InstanceTransform;
		Camera mainCam = MainCamera.Instance;
		Camera thisCam = GetComponent<Camera>();
		
		if(mainCam != null && thisCam != null)
		{
			thisCam.fieldOfView = mainCam.fieldOfView;
			thisCam.farClipPlane = mainCam.farClipPlane;
			thisCam.nearClipPlane = mainCam.nearClipPlane;
		}
		
		if(main != null)
		{
			transform.position = main.position;
			transform.rotation = main.rotation;
			transform.localScale = main.localScale;
		}
	}

	void Update () 
	{
		CopySettings();
	}
	
	void OnPreCull()
	{
		// This attempts to reduce the lag between cameras
		CopySettings();
	}
}
