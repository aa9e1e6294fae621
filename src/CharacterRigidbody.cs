using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One physical part of a character slice: its rigidbody, colliders, joint to its parent and the
/// pose it was built in (relative to the slice's base).
/// </summary>
public class CharacterRigidbody : MonoBehaviour
{
    [Serializable]
    public class Properties
    {
        public float chanceOfDetatchingOnDeath;
    }

    public Properties properties;
    public CharacterSlice parentSlice;
    public Rigidbody body;
    public List<Collider> colliders = new List<Collider>();
    public Mesh sharedMesh;
    public Foot foot;

    public ConfigurableJoint joint;
    public bool jointIsConnected = true;
    public Vector3 parentAnchorLocalPosition;

    public Vector3 initialPosition;
    public Quaternion initialRotation = Quaternion.identity;
    public Vector3 initialCenterOfMass;

    public Vector3 lastValidPosition;
    public Vector3 afterDeathAccelerationDirection;

    float m_massScale = 1;
    float m_baseMass = -1;

    public bool isKinematic
    {
        get{
            return body != null && body.isKinematic;
        }
        set{
            if( body != null ){
                body.isKinematic = value;
            }
        }
    }

    /// <summary>
    /// Scales the rigidbody's mass relative to the mass it had before any scaling.
    /// </summary>
    public float massScale
    {
        get{
            return m_massScale;
        }
        set{
            if( body != null ){
                if( m_baseMass < 0 ){
                    m_baseMass = body.mass / m_massScale;
                }
                body.mass = m_baseMass * value;
            }
            m_massScale = value;
        }
    }

    public Vector3 centerOfMassPos
    {
        get{
            return transform.TransformPoint( body.centerOfMass );
        }
    }

    public bool IsFoot
    {
        get{
            return foot != null;
        }
    }

    public bool IsPelvis
    {
        get{
            return parentSlice is BiPed && parentSlice.baseBody == this;
        }
    }

    public bool IsBelly
    {
        get{
            return parentSlice is BodySlice && parentSlice.connectFromBody == this;
        }
    }

    public bool IsHead
    {
        get{
            return parentSlice is HeadSlice && parentSlice.connectFromBody == this;
        }
    }

    /// <summary>
    /// Feet (steered by the foot logic) and kinematic bodies are not sped up after death.
    /// </summary>
    public bool CanAccelerateAfterDeath
    {
        get{
            return !IsFoot && !isKinematic;
        }
    }

    /// <summary>
    /// True while an unbroken chain of connected joints leads from this body to the legs' pelvis.
    /// </summary>
    public bool IsStillConnectedToRootByJoint
    {
        get{
            var current = this;
            for (int i = 0; i < 64 && current != null; i++) {
                if( current.IsPelvis ){
                    return true;
                }
                if( current.joint == null || !current.jointIsConnected || current.joint.connectedBody == null ){
                    return false;
                }
                current = current.joint.connectedBody.GetComponent<CharacterRigidbody>();
            }
            return false;
        }
    }

    /// <summary>
    /// A point local to this body, placed where it was when the slice was built, relative to the
    /// slice's base.
    /// </summary>
    public Vector3 TransformInitialPoint( Vector3 localPoint )
    {
        return initialPosition + initialRotation * localPoint;
    }

    // The body this one is joined to (null for a slice's root when nothing is above it).
    CharacterRigidbody jointParent;

    /// <summary>
    /// Joins this body, at its own origin, to the other body where that point is now.
    /// </summary>
    public void ConnectTo( CharacterRigidbody parent )
    {
        jointParent = parent;
        parentAnchorLocalPosition = parent.transform.InverseTransformPoint( transform.position );
        MakeJoint();
    }

    void MakeJoint()
    {
        joint = gameObject.AddComponent<ConfigurableJoint>();
        joint.autoConfigureConnectedAnchor = false;
        joint.connectedBody = jointParent.body;
        joint.anchor = Vector3.zero;
        joint.connectedAnchor = parentAnchorLocalPosition;
        joint.xMotion = ConfigurableJointMotion.Locked;
        joint.yMotion = ConfigurableJointMotion.Locked;
        joint.zMotion = ConfigurableJointMotion.Locked;
        jointIsConnected = true;
    }

    public void ApplyBodyProperties()
    {
        // Death changes the mass scale of some bodies; a revived body gets its own mass back.
        massScale = 1;
        // A joint torn off on death is made again.
        if( joint == null && jointParent != null ){
            MakeJoint();
        }
    }

    public void SetPose( Vector3 position, Quaternion rotation )
    {
        transform.position = position;
        transform.rotation = rotation;
        if( body != null ){
            body.position = position;
            body.rotation = rotation;
        }
    }

    // Poses stored for the revive rewind: StoreFrame pushes the current pose, RestoreFrame pops
    // the newest one back onto the body.
    const int MAX_STORED_FRAMES = 128;
    Vector3[] storedPositions = new Vector3[ MAX_STORED_FRAMES ];
    Quaternion[] storedRotations = new Quaternion[ MAX_STORED_FRAMES ];
    int nextStoredFrame;
    int numStoredFrames;

    public void StoreFrame()
    {
        storedPositions[ nextStoredFrame ] = transform.position;
        storedRotations[ nextStoredFrame ] = transform.rotation;
        nextStoredFrame = ( nextStoredFrame + 1 ) % MAX_STORED_FRAMES;
        numStoredFrames = Mathf.Min( numStoredFrames + 1, MAX_STORED_FRAMES );
    }

    public void RestoreFrame()
    {
        if( numStoredFrames <= 0 ){
            return;
        }
        numStoredFrames--;
        nextStoredFrame = ( nextStoredFrame + MAX_STORED_FRAMES - 1 ) % MAX_STORED_FRAMES;
        SetPose( storedPositions[ nextStoredFrame ], storedRotations[ nextStoredFrame ] );
        // A foot is posed from its own copy of the pose, which goes back with it.
        if( foot != null ){
            foot.__currentBasePosition = storedPositions[ nextStoredFrame ];
            foot.__currentRotation = storedRotations[ nextStoredFrame ];
        }
    }
}
