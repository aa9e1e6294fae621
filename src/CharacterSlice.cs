using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One part of a character (legs, body or head): its bodies, renderers and base pose. It is no
/// component: its owner (the turn table, a bystander spawner or the challenge ghost) drives its
/// Update and FixedUpdate by hand.
/// </summary>
public class CharacterSlice : Object
{
    // The values are the slice type indices used across the game (Inventory selections, slice
    // icons, combination bits): 0 legs, 1 body, 2 head.
    public enum Type
    {
        Legs,
        Body,
        Head,
    }

    public class CharacterMeshRenderer
    {
        public Renderer renderer;
    }

    public Type type;
    public CharacterSliceProperties properties;
    public GameObject gameObject;
    public bool beFemale;
    public int characterIndex;
    public CharacterType characterType;
    public bool isChaser;
    public int overrideLayer = -1;
    public float zoomedInAmount;

    public List<CharacterRigidbody> bodies = new List<CharacterRigidbody>();
    public List<CharacterMeshRenderer> renderers = new List<CharacterMeshRenderer>();

    // baseBody is the slice's root body; connectFromBody joins the parent slice's
    // connectChildrenWithBody.
    public CharacterRigidbody baseBody;
    public CharacterRigidbody connectFromBody;
    public CharacterRigidbody connectChildrenWithBody;

    public BiPed forcedBiPedConnection;

    public Vector3 currentBasePosition;
    public Quaternion currentBaseRotation = Quaternion.identity;

    public bool isBystander
    {
        get{
            return characterType == CharacterType.Bystander;
        }
    }

    public bool isChallengeOpponent
    {
        get{
            return characterType == CharacterType.ChallengeOpponent;
        }
    }

    /// <summary>
    /// The legs this slice belongs to: itself for legs, the forced connection for spawned
    /// characters, otherwise the turn table's matching legs.
    /// </summary>
    public BiPed biPed
    {
        get{
            if( this is BiPed )
            {
                return (BiPed)this;
            }
            if( forcedBiPedConnection != null )
            {
                return forcedBiPedConnection;
            }
            if( CharacterTurnTable.Instance != null )
            {
                return CharacterTurnTable.Instance.GetMatchingSlice( this, Type.Legs ) as BiPed;
            }
            return null;
        }
    }

    public static CharacterSlice CreateSlice( CharacterSliceProperties properties, bool beFemale )
    {
        if( properties == null )
        {
            return null;
        }
        CharacterSlice slice;
        if( properties is LegsSliceProperties )
        {
            slice = new BiPed();
        }
        else if( properties is BodySliceProperties )
        {
            slice = new BodySlice();
        }
        else
        {
            slice = new HeadSlice();
        }
        slice.properties = properties;
        slice.type = (Type)properties.TypeIndex;
        slice.beFemale = beFemale;
        slice.name = properties.name;
        if( properties.characterProperties != null )
        {
            slice.characterIndex = properties.characterProperties.characterIndex;
        }
        return slice;
    }

    // The slice this one hangs from: the legs for a body, the body for a head, none for legs or a
    // slice on its own.
    CharacterSlice parentSlice
    {
        get{
            return type == Type.Legs ? null : GetMatchingSlice( (int)type - 1 );
        }
    }

    /// <summary>
    /// Builds the slice's GameObject tree from its model, once, posed around the given base. A body
    /// or head waits until the slice it hangs from is built, then joins that slice's
    /// connectChildrenWithBody. Every node of the model with a mesh becomes a body, joined at its
    /// own origin to the nearest body above it in the model.
    /// </summary>
    public void AttemptCreation( Vector3 position, Quaternion rotation, Vector3 scale )
    {
        if( gameObject != null )
        {
            return;
        }
        CharacterRigidbody connectTo = null;
        var parent = parentSlice;
        if( parent != null )
        {
            connectTo = parent.connectChildrenWithBody;
            if( connectTo == null )
            {
                return;
            }
        }

        var model = beFemale && properties.femalePrefab != null ? properties.femalePrefab : properties.prefab;
        gameObject = Instantiate( model );
        gameObject.name = name;
        var root = gameObject.transform;
        root.localPosition = Vector3.zero;
        root.localRotation = Quaternion.identity;
        root.localScale = Vector3.one;

        var nodes = new List<Transform>();
        var parentBodies = new List<int>();
        CollectBodies( root, -1, nodes, parentBodies );

        foreach (var node in nodes) {
            // Bodies hang straight under the root, so moving one never drags another.
            node.SetParent( root, true );
            var body = node.gameObject.GetOrCreateComponent<CharacterRigidbody>();
            body.parentSlice = this;
            body.sharedMesh = node.GetMesh();
            body.initialPosition = Vector3.Scale( node.localPosition, scale );
            body.initialRotation = node.localRotation;
            node.localScale = Vector3.Scale( node.localScale, scale );

            var bounds = body.sharedMesh.bounds;
            body.body = node.gameObject.GetOrCreateComponent<Rigidbody>();
            body.body.centerOfMass = bounds.center;
            body.body.isKinematic = true;
            body.initialCenterOfMass = body.TransformInitialPoint( Vector3.Scale( bounds.center, node.localScale ) );
            var collider = node.gameObject.AddComponent<BoxCollider>();
            collider.center = bounds.center;
            collider.size = bounds.size;
            body.colliders.Add( collider );

            if( baseBody == null )
            {
                baseBody = body;
                connectFromBody = body;
            }
            bodies.Add( body );
            NewBodyAdded( body );
        }

        Rebase( position, rotation );

        for (int i = 0; i < bodies.Count; i++) {
            var joinTo = parentBodies[i] >= 0 ? bodies[ parentBodies[i] ] : ( bodies[i] == baseBody ? connectTo : null );
            if( joinTo != null )
            {
                bodies[i].ConnectTo( joinTo );
            }
        }

        foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>( true )) {
            renderers.Add( new CharacterMeshRenderer{ renderer = renderer } );
        }
        foreach (var attachement in gameObject.GetComponentsInChildren<CharacterAttachement>( true )) {
            attachement.SetParentSlice( this );
        }

        SliceCreated();
    }

    // Depth first, so a body always comes after the body it hangs from.
    static void CollectBodies( Transform node, int parentBody, List<Transform> nodes, List<int> parentBodies )
    {
        for (int i = 0; i < node.childCount; i++) {
            var child = node.GetChild( i );
            int childParent = parentBody;
            if( child.GetMesh() != null )
            {
                childParent = nodes.Count;
                nodes.Add( child );
                parentBodies.Add( parentBody );
            }
            CollectBodies( child, childParent, nodes, parentBodies );
        }
    }

    public virtual void Destroy()
    {
        if( gameObject != null )
        {
            Object.Destroy( gameObject );
        }
        gameObject = null;
        bodies.Clear();
        renderers.Clear();
        baseBody = null;
        connectFromBody = null;
        connectChildrenWithBody = null;
    }

    // A body or head slice is carried by the forces of its legs (BiPed overrides these).
    public virtual void Update()
    {
    }

    public virtual void FixedUpdate()
    {
    }

    protected virtual void SliceCreated()
    {
    }

    public virtual void NewBodyAdded( CharacterRigidbody body )
    {
    }

    /// <summary>
    /// Puts the slice on the layer of whoever it belongs to, or on overrideLayer when one is set.
    /// </summary>
    public void UpdateBodyProperties()
    {
        if( gameObject == null )
        {
            return;
        }
        int layer = overrideLayer >= 0 ? overrideLayer : (int)characterLayer;
        if( gameObject.layer != layer )
        {
            new Layer( layer ).ApplyToObject( gameObject, true );
        }
    }

    Layer characterLayer
    {
        get{
            if( isChaser ) return Layers.PlayerChaser;
            if( isBystander ) return Layers.PlayerBystander;
            if( isChallengeOpponent ) return Layers.PlayerOpponent;
            var legs = biPed;
            if( legs != null && legs == BiPed.ActiveDeadInstance ) return Layers.PlayerCorpse;
            return Layers.Player;
        }
    }

    /// <summary>
    /// The slice of the given type (a CharacterSlice.Type index) that belongs to the same
    /// character.
    /// </summary>
    public CharacterSlice GetMatchingSlice( int sliceType )
    {
        var wanted = (Type)sliceType;
        if( wanted == type )
        {
            return this;
        }
        var legs = biPed;
        if( legs == null )
        {
            return null;
        }
        if( wanted == Type.Legs )
        {
            return legs;
        }
        if( wanted == Type.Body )
        {
            return legs.desiredBodySlice;
        }
        return legs.desiredHeadSlice;
    }

    /// <summary>
    /// Puts every body back in its initial pose around the new base, at rest.
    /// </summary>
    public void Rebase( Vector3 basePosition, Quaternion baseRotation )
    {
        currentBasePosition = basePosition;
        currentBaseRotation = baseRotation;
        foreach (var body in bodies) {
            if( body == null ){
                continue;
            }
            var position = basePosition + baseRotation * body.initialPosition;
            body.SetPose( position, baseRotation * body.initialRotation );
            body.lastValidPosition = position;
            if( body.body != null ){
                body.body.velocity = Vector3.zero;
                body.body.angularVelocity = Vector3.zero;
            }
        }
    }

    public void Move( Vector3 amount )
    {
        currentBasePosition += amount;
        foreach (var body in bodies) {
            if( body != null ){
                body.SetPose( body.transform.position + amount, body.transform.rotation );
            }
        }
    }

    public static bool IsTransformPartOfSlice( Transform transform, CharacterSlice slice )
    {
        return transform != null && slice != null && slice.gameObject != null && transform.IsChildOf( slice.gameObject.transform );
    }

    // One cached copy of each material per variant, made on first use.
    static Dictionary<Material, Material> greyMaterials = new Dictionary<Material, Material>();
    static Dictionary<Material, Material> redMaterials = new Dictionary<Material, Material>();
    static Dictionary<Material, Material> flybackMaterials = new Dictionary<Material, Material>();
    static Dictionary<Material, Material> fadeoutMaterials = new Dictionary<Material, Material>();

    static Material GetVariant( Dictionary<Material, Material> cache, Material material, string suffix, System.Action<Material> setup )
    {
        if( material == null )
        {
            return null;
        }
        Material variant;
        if( !cache.TryGetValue( material, out variant ) || variant == null )
        {
            variant = new Material( material );
            variant.name = material.name + suffix;
            setup( variant );
            cache[ material ] = variant;
        }
        return variant;
    }

    public static Material GetGreyVersionOfMaterial( Material material )
    {
        return GetVariant( greyMaterials, material, " (Grey)", x => x.color = Color.gray );
    }

    public static Material GetRedVersionOfMaterial( Material material )
    {
        return GetVariant( redMaterials, material, " (Red)", x => x.color = Color.red );
    }

    public static Material GetFlybackVersionOfMaterial( Material material )
    {
        return GetVariant( flybackMaterials, material, " (Flyback)", x => {
            var flyback = GlobalReferences.Instance.flybackCharacterMaterial;
            if( flyback != null ){
                x.shader = flyback.shader;
            }
        } );
    }

    public static Material GetFadeoutVersionOfMaterial( Material material )
    {
        return GetVariant( fadeoutMaterials, material, " (Fadeout)", x => {
            var cutoutShader = GlobalReferences.Instance.centerCutoutShader;
            if( cutoutShader != null ){
                x.shader = cutoutShader;
            }
            x.SetTexture( "_DitherTex", GlobalReferences.Instance.ditherTexture );
        } );
    }
}
