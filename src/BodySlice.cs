using UnityEngine;

public class BodySlice : CharacterSlice
{
    public CharacterRigidbody Shoulders;
    public CharacterRigidbody ForearmL;
    public CharacterRigidbody ForearmR;

    new public BodySliceProperties properties
    {
        get{
            return base.properties as BodySliceProperties;
        }
    }

    public override void NewBodyAdded( CharacterRigidbody body )
    {
        if( body.name == "Shoulders" ){
            Shoulders = body;
            // The head slice hangs from the shoulders.
            connectChildrenWithBody = body;
        }
        else if( body.name == "ForearmL" ){
            ForearmL = body;
        }
        else if( body.name == "ForearmR" ){
            ForearmR = body;
        }
    }

    /// <summary>
    /// The transform the character's badge sits on, or null before the slice is built.
    /// </summary>
    public Transform FindBadge()
    {
        if( gameObject == null )
        {
            return null;
        }
        var badge = gameObject.transform.GetComponentInChildren<CharacterBadge>();
        return badge != null ? badge.transform : null;
    }
}
