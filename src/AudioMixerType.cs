/// <summary>
/// The mixer group a sound plays through; MainCamera keeps one audio source per value.
/// </summary>
public enum AudioMixerType
{
    Foley,
    UI,
    VO,
}
