/// <summary>
/// Who a character slice belongs to. Slices start as MainPlayer (the default), and
/// PlayerCharacter names the same value.
/// </summary>
public enum CharacterType
{
    MainPlayer,
    PlayerCharacter = MainPlayer,
    Bystander,
    ChallengeOpponent,
}
