/// <summary>
/// The menu the game shows. A run starts in the default value, so Gameplay must stay first.
/// </summary>
public enum MenuState
{
    Gameplay,
    Paused,
    CharacterSelect,
    WorldSelect,
    StickerEditor,
    BadgeSelector,
    LauncherSelect,
    ChallengePrepare,
    Settings,
}
