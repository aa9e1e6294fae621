using UnityEngine;
using System.Collections.Generic;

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
            // Behaviour comes with the menus that draw set arrows (world and badge select).
        }
    }

    public static CharacterTurnTable Instance;

    public AudioClip tickSound;
    public float setArrowScale = 1;
    public bool startOnFirstMostLockedCharacter;
    public bool enteredFromWorldSelect;

    public Vector3 origin;
    public Vector3 gravity;
    public Vector3 slicesCameraPosition = new Vector3( 0, 1.25f, 3.5f );
    public Vector3 desiredCameraPosition;
    public Vector3 desiredCameraLookat;

    // The player's slices by CharacterSlice.Type index: legs, body, head.
    CharacterSlice[] selectedSlices = new CharacterSlice[ 3 ];

    // Character indices in the order the character select shows them, and the one it starts on.
    public List<int> characterOrder = new List<int>();
    public int currentOrderIndex;

    void Awake()
    {
        Instance = this;
    }

    public void Initialise()
    {
        SortCharacterOrder();
        CreateSelectedSlices();
    }

    // The selected character, built from Inventory's selection at the spawn point, legs first so
    // the body and head have something to join.
    void CreateSelectedSlices()
    {
        bool beFemale = Inventory.Instance.BeFemale.Bool;
        for (int i = 0; i < selectedSlices.Length; i++) {
            var character = CharacterProperties.GetCharacterProperties( Inventory.GetSelectionValueForSliceType( i ).Value );
            selectedSlices[i] = CharacterSlice.CreateSlice( character.GetPropertiesForSliceType( (CharacterSlice.Type)i ), beFemale );
        }
        PlaceSelectedSlices();
    }

    void PlaceSelectedSlices()
    {
        foreach (var slice in selectedSlices) {
            slice.AttemptCreation( Game.Instance.characterSpawnOffset, Quaternion.identity, Vector3.one );
            slice.UpdateBodyProperties();
        }
    }

    void DestroySelectedSlices()
    {
        for (int i = 0; i < selectedSlices.Length; i++) {
            if( selectedSlices[i] != null )
            {
                selectedSlices[i].Destroy();
                selectedSlices[i] = null;
            }
        }
    }

    bool SelectionChanged
    {
        get{
            for (int i = 0; i < selectedSlices.Length; i++) {
                var properties = selectedSlices[i].properties;
                if( properties.characterProperties.characterIndex != Inventory.GetSelectionValueForSliceType( i ).Value
                    || selectedSlices[i].beFemale != Inventory.Instance.BeFemale.Bool )
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A new run: the corpse of the last one goes and the selected character stands fresh at the
    /// spawn point.
    /// </summary>
    public void Reload()
    {
        BiPed.DestroyActiveDeadInstance();
        DestroySelectedSlices();
        CreateSelectedSlices();
    }

    /// <summary>
    /// Orders the characters for the character select: the most complete first, then by index.
    /// The select starts on the selected legs' character, or on the first of the most locked
    /// ones when asked to.
    /// </summary>
    public void SortCharacterOrder()
    {
        characterOrder.Clear();
        for (int i = 0; i < CharacterProperties.NumCharacters; i++) {
            if( CharacterProperties.GetCharacterProperties( i ) != null )
            {
                characterOrder.Add( i );
            }
        }
        characterOrder.Sort( ( a, b ) => {
            int byUnlocked = CharacterProperties.GetCharacterProperties( b ).numSlicesUnlocked.CompareTo( CharacterProperties.GetCharacterProperties( a ).numSlicesUnlocked );
            return byUnlocked != 0 ? byUnlocked : a.CompareTo( b );
        } );
        currentOrderIndex = Mathf.Max( 0, characterOrder.IndexOf( Inventory.Instance.SelectedLegs.Value ) );
        if( startOnFirstMostLockedCharacter && characterOrder.Count > 0 )
        {
            startOnFirstMostLockedCharacter = false;
            int fewest = CharacterProperties.GetCharacterProperties( characterOrder[ characterOrder.Count - 1 ] ).numSlicesUnlocked;
            currentOrderIndex = characterOrder.FindIndex( x => CharacterProperties.GetCharacterProperties( x ).numSlicesUnlocked == fewest );
        }
    }

    /// <summary>
    /// Called by Game each frame: keeps the selected character built from the selection and
    /// waiting at the spawn point until it steps, updates it and the corpse, and places the
    /// character select camera.
    /// </summary>
    public void UpdateTurntable()
    {
        var legs = selectedSlices[ (int)CharacterSlice.Type.Legs ] as BiPed;
        if( !legs.HasStartedStepping && ( SelectionChanged || legs.currentBasePosition != Game.Instance.characterSpawnOffset ) )
        {
            DestroySelectedSlices();
            CreateSelectedSlices();
        }
        PlaceSelectedSlices();
        foreach (var slice in selectedSlices) {
            slice.Update();
        }
        BiPed.UpdateActiveDeadInstanceBodyProperties();
        BiPed.UpdateActiveDeadInstance();

        origin = Game.Instance.characterSpawnOffset;
        desiredCameraLookat = origin + Vector3.up;
        desiredCameraPosition = origin + slicesCameraPosition;
    }

    void FixedUpdate()
    {
        foreach (var slice in selectedSlices) {
            if( slice == null )
            {
                continue;
            }
            slice.FixedUpdate();
            // The menus push the characters on the table as they slide past.
            foreach (var body in slice.bodies) {
                body.body.AddForce( gravity, ForceMode.Acceleration );
            }
        }
        var dead = BiPed.ActiveDeadInstance;
        if( dead != null )
        {
            dead.FixedUpdate();
            if( dead.forcedBodySlice != null ) dead.forcedBodySlice.FixedUpdate();
            if( dead.forcedHeadSlice != null ) dead.forcedHeadSlice.FixedUpdate();
        }
    }

    public CharacterSlice GetSelectedSlice( CharacterSlice.Type type )
    {
        return selectedSlices[ (int)type ];
    }

    /// <summary>
    /// The slice of the given type that goes with a slice of the selected character, or null for
    /// a slice that is not on the table.
    /// </summary>
    public CharacterSlice GetMatchingSlice( CharacterSlice slice, CharacterSlice.Type type )
    {
        if( System.Array.IndexOf( selectedSlices, slice ) >= 0 )
        {
            return selectedSlices[ (int)type ];
        }
        return null;
    }

    /// <summary>
    /// The dead player leaves the table as BiPed.ActiveDeadInstance, taking its body and head
    /// with it, and a fresh selected character takes its place for the menus and the next run.
    /// </summary>
    public void MakeCorpse( BiPed biPed )
    {
        if( biPed != selectedSlices[ (int)CharacterSlice.Type.Legs ] )
        {
            return;
        }
        BiPed.DestroyActiveDeadInstance();
        biPed.forcedBodySlice = selectedSlices[ (int)CharacterSlice.Type.Body ] as BodySlice;
        biPed.forcedHeadSlice = selectedSlices[ (int)CharacterSlice.Type.Head ] as HeadSlice;
        biPed.forcedBodySlice.forcedBiPedConnection = biPed;
        biPed.forcedHeadSlice.forcedBiPedConnection = biPed;
        BiPed.ActiveDeadInstance = biPed;
        CreateSelectedSlices();
    }

    /// <summary>
    /// A revived corpse goes back on the table as the selected character, replacing the fresh one.
    /// </summary>
    public void UncorpsifyActiveDeadInstance( BiPed biPed )
    {
        if( biPed != BiPed.ActiveDeadInstance )
        {
            return;
        }
        DestroySelectedSlices();
        selectedSlices[ (int)CharacterSlice.Type.Legs ] = biPed;
        selectedSlices[ (int)CharacterSlice.Type.Body ] = biPed.forcedBodySlice;
        selectedSlices[ (int)CharacterSlice.Type.Head ] = biPed.forcedHeadSlice;
        biPed.forcedBodySlice.forcedBiPedConnection = null;
        biPed.forcedHeadSlice.forcedBiPedConnection = null;
        biPed.forcedBodySlice = null;
        biPed.forcedHeadSlice = null;
        BiPed.ActiveDeadInstance = null;
        foreach (var slice in selectedSlices) {
            slice.UpdateBodyProperties();
        }
    }
}
