/// <summary>
/// The menu opened from inside a run. None must stay 0: callers compare the state with 0.
/// </summary>
public enum InGameMenuState
{
    None,
    MissionStand,
    CostumeBuy,
    OnesiePack,
}
