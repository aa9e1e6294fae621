using UnityEngine;

/// <summary>
/// Lets designers create these assets from the editor's Create menu.
/// </summary>
[CreateAssetMenu]
public class HeadSliceProperties : CharacterSliceProperties
{
    /// <summary>
    /// Defaults to 1 when unset; the claw angle defaults to 0.
    /// </summary>
    public float headRotationFixScale = 1;
    public float clawArmAngleOffset;
}
