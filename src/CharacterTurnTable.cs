using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The character select turn table: owns the player's slices, the selection and the corpse of
/// the last run, lets the player step each slice through the characters in the character select,
/// and places the camera for the character menus.
/// </summary>
public class CharacterTurnTable : MonoBehaviour
{
    [System.Serializable]
    public class ArrowState
    {
        float shownAmount;
        float pressedAmount;

        /// <summary>
        /// Draws one set arrow facing the camera: it grows in while active and shrinks away when
        /// not, dips while pressed, is grey at the end of its list and flashes red while there is
        /// something new that way.
        /// </summary>
        public void UpdateAndDrawArrow( Vector3 position, bool pressed, bool pointsLeft, bool active, float scale, bool atEnd, bool hasNew )
        {
            float speed = Game.unscaledDeltaTime * 8f;
            shownAmount = Mathf.MoveTowards( shownAmount, active ? 1f : 0f, speed );
            pressedAmount = Mathf.MoveTowards( pressedAmount, pressed ? 1f : 0f, speed * 2f );
            if( shownAmount <= 0f )
            {
                return;
            }
            var material = GlobalReferences.Instance.defaultMaterial;
            if( atEnd )
            {
                material = CharacterSlice.GetGreyVersionOfMaterial( material );
            }
            else if( hasNew && Mathf.Repeat( Game.unscaledTime, 0.5f ) >= 0.25f )
            {
                material = CharacterSlice.GetRedVersionOfMaterial( material );
            }
            var size = Vector3.one * scale * Game.GetDistanceForTimeHalf( shownAmount ) * ( 1f - 0.25f * pressedAmount );
            if( pointsLeft )
            {
                size.x = -size.x;
            }
            var rotation = Quaternion.LookRotation( position - MainCamera.InstancePos, Vector3.up );
            SceneRender.DrawMesh( Instance.setArrowMesh, Matrix4x4.TRS( position, rotation, size ), material, Layers.Default.Index, null, 0 );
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

    // The character select: a pair of set arrows beside each slice (heights above the origin by
    // slice type), the name and owned count of the character last stepped to, and the button
    // that buys its locked slices.
    public Mesh setArrowMesh;
    public float[] setArrowHeights = { 0.45f, 1.15f, 1.6f };
    public float setArrowSideOffset = 0.75f;
    public ArrowState[] leftSetArrowStates = { new ArrowState(), new ArrowState(), new ArrowState() };
    public ArrowState[] rightSetArrowStates = { new ArrowState(), new ArrowState(), new ArrowState() };
    public GameObject uiCanvas;
    public FontRenderer characterNameText;
    public FontRenderer unlockedAmountText;
    public MeshButton buyButton;

    // The character each slice shows while the character select is open, by slice type; a
    // shown slice the player owns is the selection.
    int[] shownCharacters = new int[ 3 ];
    int focusedSliceType;
    bool inputWasOn;
    Vector3 lastInputPosition;
    // Whether each slice on the table was built with the locked look.
    bool[] builtLocked = new bool[ 3 ];

    void Awake()
    {
        Instance = this;
        // A corpse left from an earlier scene went with that scene.
        BiPed.ActiveDeadInstance = null;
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
            var character = CharacterProperties.GetCharacterProperties( ShownCharacterIndex( i ) );
            selectedSlices[i] = CharacterSlice.CreateSlice( character.GetPropertiesForSliceType( (CharacterSlice.Type)i ), beFemale );
            builtLocked[i] = !selectedSlices[i].properties.isUnlocked;
        }
        PlaceSelectedSlices();
    }

    // The character select shows the stepped-to slices; everywhere else the selection stands.
    int ShownCharacterIndex( int sliceType )
    {
        return Game.Instance.IsInCharacterSelect ? shownCharacters[ sliceType ] : Inventory.GetSelectionValueForSliceType( sliceType ).Value;
    }

    // A slice the player doesn't own is drawn in the locked material.
    void PlaceSelectedSlices()
    {
        for (int i = 0; i < selectedSlices.Length; i++) {
            var slice = selectedSlices[i];
            slice.AttemptCreation( Game.Instance.characterSpawnOffset, Quaternion.identity, Vector3.one );
            slice.UpdateBodyProperties();
            if( builtLocked[i] )
            {
                foreach (var meshRenderer in slice.renderers) {
                    meshRenderer.renderer.sharedMaterial = GlobalReferences.Instance.lockedCharacterMaterial;
                }
            }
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
                if( properties.characterProperties.characterIndex != ShownCharacterIndex( i )
                    || selectedSlices[i].beFemale != Inventory.Instance.BeFemale.Bool
                    || builtLocked[i] == properties.isUnlocked )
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
        bool startOnLocked = startOnFirstMostLockedCharacter && characterOrder.Count > 0;
        if( startOnLocked )
        {
            startOnFirstMostLockedCharacter = false;
            int fewest = CharacterProperties.GetCharacterProperties( characterOrder[ characterOrder.Count - 1 ] ).numSlicesUnlocked;
            currentOrderIndex = characterOrder.FindIndex( x => CharacterProperties.GetCharacterProperties( x ).numSlicesUnlocked == fewest );
        }
        // The select opens on the selection, or with every slice on that most locked character.
        for (int i = 0; i < shownCharacters.Length; i++) {
            shownCharacters[i] = startOnLocked ? characterOrder[ currentOrderIndex ] : Inventory.GetSelectionValueForSliceType( i ).Value;
        }
        focusedSliceType = (int)CharacterSlice.Type.Legs;
    }

    /// <summary>
    /// Steps one slice of the character select to the next or previous character in the order,
    /// stopping at either end. A slice the player owns becomes the selection at once; a locked
    /// one is only shown.
    /// </summary>
    public void StepSlice( CharacterSlice.Type type, int direction )
    {
        int sliceIndex = (int)type;
        int orderIndex = characterOrder.IndexOf( shownCharacters[sliceIndex] );
        int next = Mathf.Clamp( orderIndex + direction, 0, characterOrder.Count - 1 );
        if( next == orderIndex )
        {
            return;
        }
        shownCharacters[sliceIndex] = characterOrder[ next ];
        focusedSliceType = sliceIndex;
        Utils.PlayUI( tickSound );
        SelectOwnedShownSlices();
    }

    void SelectOwnedShownSlices()
    {
        for (int i = 0; i < shownCharacters.Length; i++) {
            if( CharacterProperties.GetCharacterProperties( shownCharacters[i] ).GetPropertiesForSliceType( (CharacterSlice.Type)i ).isUnlocked )
            {
                Inventory.GetSelectionValueForSliceType( i ).Value = shownCharacters[i];
            }
        }
    }

    CharacterProperties FocusedCharacter
    {
        get{
            return CharacterProperties.GetCharacterProperties( shownCharacters[ focusedSliceType ] );
        }
    }

    /// <summary>
    /// Buys the locked slices of the character last stepped to; once the store has been paid the
    /// shown slices are the selection.
    /// </summary>
    public void BuyPressed()
    {
        var character = FocusedCharacter;
        Inventory.Instance.PurchaseProduct( character.GetPurchaseProductForLockedCombination( character.lockedCombinationIndex ), SelectOwnedShownSlices );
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

        UpdateCharacterSelect();
    }

    /// <summary>
    /// The character select's input and display. Once the menu is fully in, a tap released on
    /// the left or right quarter of the screen steps the slice whose arrows are nearest the tap's
    /// height; the arrows, the focused character's name and owned count and the button with the
    /// store's price for its locked slices follow the menu in.
    /// </summary>
    void UpdateCharacterSelect()
    {
        var game = Game.Instance;
        float inAmount = game.IsInCharacterSelect ? game.characterSelectMenuAmount : 0f;
        bool inputOn = inAmount >= 1f && game.IsInputHeld;
        if( inputOn )
        {
            lastInputPosition = Input.mousePosition;
            lastInputPosition.x /= Screen.width;
            lastInputPosition.y /= Screen.height;
        }
        int row = inAmount >= 1f ? NearestSliceTypeOnScreen( lastInputPosition.y ) : -1;
        if( !inputOn && inputWasOn && inAmount >= 1f )
        {
            if( lastInputPosition.x < 0.25f )
            {
                StepSlice( (CharacterSlice.Type)row, -1 );
            }
            else if( lastInputPosition.x > 0.75f )
            {
                StepSlice( (CharacterSlice.Type)row, 1 );
            }
        }
        inputWasOn = inputOn;

        bool visible = inAmount > 0.5f;
        Vector3 right = Vector3.Cross( Vector3.up, desiredCameraLookat - desiredCameraPosition ).normalized;
        for (int i = 0; i < shownCharacters.Length; i++) {
            Vector3 center = origin + Vector3.up * setArrowHeights[i];
            int orderIndex = characterOrder.IndexOf( shownCharacters[i] );
            bool pressed = inputOn && row == i;
            leftSetArrowStates[i].UpdateAndDrawArrow( center - right * setArrowSideOffset, pressed && lastInputPosition.x < 0.25f, true, visible, setArrowScale, orderIndex <= 0, false );
            rightSetArrowStates[i].UpdateAndDrawArrow( center + right * setArrowSideOffset, pressed && lastInputPosition.x > 0.75f, false, visible, setArrowScale, orderIndex >= characterOrder.Count - 1, false );
        }

        uiCanvas.SetActive( visible );
        if( visible )
        {
            var character = FocusedCharacter;
            characterNameText.translationKey = character.translatedNameKey;
            unlockedAmountText.translationKey = Strings.CharacterAmountUnlockedFormating;
            unlockedAmountText.numberToInsert = character.numSlicesUnlocked;
            int locked = character.lockedCombinationIndex;
            buyButton.gameObject.SetActive( locked != 0 );
            string price = character.GetLocalizedPriceForLockedCombination( locked );
            var priceText = Utils.GetElementOrDefault( buyButton.fontRenderers, 0 );
            if( priceText != null )
            {
                priceText.SetActualText( price );
            }
            // With no price from the store there is nothing to buy yet: the shop icon shows.
            buyButton.icon = Utils.IsNullOrEmpty( price ) ? GlobalReferences.Instance.UIButtonShopIcon : null;
            buyButton.interactable = !Utils.IsNullOrEmpty( price ) && Inventory.Instance.canInteractWithPurchaseUI;
        }
    }

    int NearestSliceTypeOnScreen( float viewportHeight )
    {
        int nearest = 0;
        float nearestDistance = float.MaxValue;
        for (int i = 0; i < setArrowHeights.Length; i++) {
            float distance = Utils.Abs( Camera.main.WorldToViewportPoint( origin + Vector3.up * setArrowHeights[i] ).y - viewportHeight );
            if( distance < nearestDistance )
            {
                nearest = i;
                nearestDistance = distance;
            }
        }
        return nearest;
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
