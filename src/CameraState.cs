using UnityEngine;

/// <summary>
/// A camera pose with how fast the camera moves to it. Callers clear a state with new/default, and
/// every state they set has a rotation, so a state is valid when its rotation is not all zero.
/// </summary>
public struct CameraState
{
    public Vector3 pos;
    public Quaternion rot;
    public float fov;
    public float acceleration;
    public float drag;

    public bool IsValid
    {
        get { return rot.x != 0f || rot.y != 0f || rot.z != 0f || rot.w != 0f; }
    }
}
