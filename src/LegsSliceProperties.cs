/*
 * Settings asset for a character's legs piece: whether it dances while walking, whether world
 * sounds may replace its own, and its step and death sound collections.
 */
using UnityEngine;

[CreateAssetMenu]
public class LegsSliceProperties : CharacterSliceProperties
{
    public bool danceWhileWalking;
    public bool allowWorldOverrideSounds;

    public RandomSoundCollection heelStepSounds;
    public RandomSoundCollection toeStepSounds;
    public RandomSoundCollection specificRightHeelStepSounds;
    public RandomSoundCollection specificRightToeStepSounds;

    public RandomSoundCollection crackDeathSounds;
    public RandomSoundCollection overStepDeathSound;
    public RandomSoundCollection caughtPlayerDeathSound;
}
