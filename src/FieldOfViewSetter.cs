/*
 * Keeps a camera matched to a desired horizontal view on start, on every update and before
 * culling. A perspective camera gets a vertical field of view derived from the horizontal one. An
 * orthographic camera gets a size scaled by the inverse aspect ratio.
 */
using UnityEngine;

public class FieldOfViewSetter : MonoBehaviour
{
	[System.NonSerialized]
	public float fieldOfViewOnStart;
	public float desiredXFieldOfView;
	Camera cam;
	void Start () 
	{
		fieldOfViewOnStart = desiredXFieldOfView;
		UpdateFeildOfView ();
	}

	void Update()
	{
		UpdateFeildOfView ();
	}

	void OnPreCull()
	{
		UpdateFeildOfView ();
	}

	public static float GetCorrectFovForXFov(float XFov)
	{
		float invAspectRatio = 1.0f / Game.aspectRatio;

		// The tablet and TV scales apply before the conversion below.
		if (Game.isTablet)
		{
			XFov *= GlobalReferences.Instance.tabletFovScale;
			
		}
		else if (Game.isTV)
		{
			XFov *= GlobalReferences.Instance.tvFovScale;
			
		}
		
		// With an inverse aspect of 1 or more, the angle is converted through tangents. For
		// example, 60° at aspect 0.5 gives tan 30° = 0.577, doubled to 1.155, which comes out at
		// about 98°. Otherwise the value is used as is.
		if (invAspectRatio < 1.0f)
		{
			return XFov;
		}
		else
		{
			float halfXFov = Mathf.Tan(XFov*Mathf.Deg2Rad*0.5f);
			float halfYFov = halfXFov*invAspectRatio;
			
			return Mathf.Atan(halfYFov)*2.0f*Mathf.Rad2Deg;
		}
	}

	public void UpdateFeildOfView()
	{
		if( isActiveAndEnabled)
		{
			if( cam == null )
			{
				cam = GetComponent<Camera>();
			}
			if( cam != null )
			{
				if( cam.orthographic){
					float invAspectRatio = 1.0f / Game.aspectRatio;
					if(invAspectRatio < 1.0f){
						cam.orthographicSize = desiredXFieldOfView;
					}else{
						cam.orthographicSize = desiredXFieldOfView * invAspectRatio;
					}
				}else{
					cam.fieldOfView = GetCorrectFovForXFov(desiredXFieldOfView);
				}
			}
		}
	}
}
