using UnityEngine;

/// <summary>
/// The character select turn table: owns the player's slices, the selection and the corpse of
/// the last run, and places the camera for the character menus.
/// </summary>
public class CharacterTurnTable : MonoBehaviour
{
    [System.Serializable]
    public class ArrowState
    {
        public void UpdateAndDrawArrow( Vector3 position, bool pressed, bool pointsLeft, bool active, float scale, bool atEnd, bool hasNew )
        {
            // Behaviour comes with the character issue.
        }
    }

    public static CharacterTurnTable Instance;

    public AudioClip tickSound;
    public float setArrowScale = 1;
    public bool startOnFirstMostLockedCharacter;
    public bool enteredFromWorldSelect;

    public Vector3 origin;
    public Vector3 gravity;
    public Vector3 slicesCameraPosition;
    public Vector3 desiredCameraPosition;
    public Vector3 desiredCameraLookat;

    void Awake()
    {
        Instance = this;
    }

    public void Initialise()
    {
        // Behaviour comes with the character issue.
    }

    public void Reload()
    {
        // Behaviour comes with the character issue.
    }

    public void SortCharacterOrder()
    {
        // Behaviour comes with the character issue.
    }

    public void UpdateTurntable()
    {
        // Behaviour comes with the character issue.
    }

    public CharacterSlice GetSelectedSlice( CharacterSlice.Type type )
    {
        // Behaviour comes with the character issue.
        return null;
    }

    public CharacterSlice GetMatchingSlice( CharacterSlice slice, CharacterSlice.Type type )
    {
        // Behaviour comes with the character issue.
        return null;
    }

    public void MakeCorpse( BiPed biPed )
    {
        // Behaviour comes with the character issue.
    }

    public void UncorpsifyActiveDeadInstance( BiPed biPed )
    {
        // Behaviour comes with the character issue.
    }
}
