/*
 * Holds global debug switches as mutable statics that the game reads directly. SROptions mirrors
 * them as instance properties so they can be edited at runtime.
 */
using UnityEngine;

public static class DebugOptions
{	
	public static bool AllowFirstPerson = false;
	public static bool AllowCameraChange = true;
	public static bool AllowMusic = true;
    public static int ForcedCameraAngle = -1;
    public static bool Invincible = false;
	public static bool PostProcessing;
	public static bool Slomo = false;
	public static bool SuperSlomo = false;
    public static bool ShowMusicDebug = false;
    public static bool PoorDevice = false;
	public static bool NoEndGameButtons = false;
    public static bool ForceAlwaysShowAdIfAvailable = false;
    public static bool ForceAlwaysShowReviveOption = false;
    public static bool Force_9x16_AspectRatio = false;

    /// <summary>
    /// A negative value leaves the death text unforced. Zero or more picks the nth translated
    /// DeathPhrase entry in SROptions.CurrentForcedDeathText.
    /// </summary>
    public static int ForceDeathText = -1;

    public static bool Force_LimitedOfferIsRunning = false;

    public static bool ForceDontDrawBackground = false;

    /// <summary>
    /// SROptions clamps writes to this value to the range 0 through World.worlds.Length.
    /// </summary>
    public static int WorldTypeForChallengeTest = 0;
}
