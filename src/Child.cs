/// <summary>
/// Indexes of an obstacle visual's children. ObstacleObject fills one array with the visual's
/// ParticleSystems and another with its AudioSources (each in child order) and indexes both with
/// this enum, so each name is its position among the children of its own kind.
/// </summary>
public enum Child
{
	// Geyser particle systems
	PreFire = 0,
	FireMuzzleFlash = 1,
	FireLoop = 2,
	// Geyser audio sources
	FirePreShotSource = 0,
	FireShot = 1,
	FireLoopSource = 2,
	FireEndShot = 3,
	FireHitPlayer = 4,
	// Web particle systems
	WebEmitter0 = 0,
	WebEmitter1 = 1,
	// Web audio sources
	WebSource0 = 0,
	WebSource1 = 1,
	WebContinious = 2,
}
