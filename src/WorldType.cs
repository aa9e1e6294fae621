/// <summary>
/// The playable worlds, in the order of World.worlds: the saved world selection is read both as an
/// index into that array and as a WorldType, and mission exclusions are a bit mask by this value.
/// RandomWorld and AllWorlds are not worlds, only markers for missions and badges.
/// </summary>
public enum WorldType
{
    Normal,
    City,
    SnowLand,
    Halloween,
    Holiday,
    RaceTrack,
    RandomWorld,
    AllWorlds,
}
