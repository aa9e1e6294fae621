/*
 * Holds one body slice's tuning values as a ScriptableObject asset: fix scales, torso friction,
 * sway and rotation, hand-sway pushes, and two step-sound collections.
 */
using UnityEngine;

/// <summary>
/// CreateAssetMenu adds this type to the editor's Create menu, so each body slice can have its own
/// asset.
/// </summary>
[CreateAssetMenu]
public class BodySliceProperties : CharacterSliceProperties
{
    public float pelvisPositionFixScale = 1;
    public float pelvisRotationFixScale = 1;
    public float shoulderPositionFixScale = 1;
    public float torsoFriction = 1;
    public float torsoZSway = 30;
    public float defaultTorsoXRotation;

    public float handSwayForwardPush;
    public float handSwayBackwardPush;
    public float handSwayOutwardPush;
    public float handSwayUpwardPush;

    public RandomSoundCollection overrideHeelStepSounds;
    public RandomSoundCollection overrideToeStepSounds;
}
