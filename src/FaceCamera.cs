using UnityEngine;

[ExecuteInEditMode]
public class FaceCamera : MonoBehaviour
{
	public float amount = 1.0f;
	public Quaternion rotationOffset = Quaternion.identity;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	void LateUpdate ()
	{

		Transform camTransform = MainCamera.InstanceTransform;

		// Objects on the screen-space 3D UI layer face the UI camera instead.
		if( gameObject.layer == (int)Layers.UI_ScreenSpace3D )
		{
			camTransform = UICamera.InstanceTransform;
		}

		if( camTransform != null )
		{
			// Local rotation is reset first so that from is the parent-driven rotation; amount 0
			// keeps it, and 1 faces the camera fully.
			transform.localRotation = Quaternion.identity;
			
			Quaternion from = transform.rotation;
			
			// NOTE: Copied code from "Always face camera" script in the unity asset store.
			// Pretty much magic.
			Quaternion to = rotationOffset * Quaternion.LookRotation( transform.position - camTransform.position, transform.up );
			
			transform.rotation = Quaternion.Slerp( from, to, amount );
		}
	}
}
