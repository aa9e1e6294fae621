/*
 * At start, joins the parent rigidbody to a sibling of the parent with a hinge that pivots at this
 * object's position. The sibling's name is this object's name with its first "joint_".Length
 * characters removed. Only rotation about the parent's local axis matching world left at start is
 * free, and it is limited to ±50 degrees.
 */
using UnityEngine;

public class CreateJoint : MonoBehaviour
{
	ConfigurableJoint m_joint;

	void Start()
	{
		//bind the back of the truck's joint's to the body of the truck so it flaps around as it is launched into the air.
		string otherObjName = gameObject.name.Substring("joint_".Length);
		Rigidbody attachBody = transform.parent.GetComponent<Rigidbody>();
		Transform otherTransform = transform.parent.parent.Find(otherObjName);
		// If no sibling has that name, no joint is created.
		if(otherTransform != null){
			Rigidbody otherBody = otherTransform.GetComponent<Rigidbody>();
			m_joint = attachBody.gameObject.AddComponent<ConfigurableJoint>();
			m_joint.connectedBody = otherBody;
			m_joint.autoConfigureConnectedAnchor = false;
			// Both anchors come from the same world point, so the two bodies begin already joined
			// without a jump.
			m_joint.anchor = attachBody.transform.InverseTransformPoint( transform.position );
			m_joint.connectedAnchor = otherBody.transform.InverseTransformPoint( transform.position);
			m_joint.axis = attachBody.transform.InverseTransformDirection(Vector3.left);
			m_joint.secondaryAxis = attachBody.transform.InverseTransformDirection(Vector3.forward);
			m_joint.xMotion = ConfigurableJointMotion.Locked;
			m_joint.yMotion = ConfigurableJointMotion.Locked;
			m_joint.zMotion = ConfigurableJointMotion.Locked;
			m_joint.angularXMotion = ConfigurableJointMotion.Limited;
			m_joint.angularYMotion = ConfigurableJointMotion.Locked;
			m_joint.angularZMotion = ConfigurableJointMotion.Locked;
			SoftJointLimit upLimit = new SoftJointLimit();
			SoftJointLimit downLimit = new SoftJointLimit();
			upLimit.limit = 50;
			downLimit.limit = -50;
			m_joint.lowAngularXLimit = downLimit;
			m_joint.highAngularXLimit = upLimit;
		}
	}
	void Update()
	{
	}
}
