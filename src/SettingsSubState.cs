/// <summary>
/// Settings sub-states Main, Language and Credits, valued 0, 1 and 2 in order.
/// </summary>
public enum SettingsSubState
{
    Main,
    Language,
    Credits,
}
