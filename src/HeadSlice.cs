using UnityEngine;

public class HeadSlice : CharacterSlice
{
    public RandomSoundCollection deathVO;
    public bool lookAtCamera;

    string currentHeadMesh = "Normal";

    new public HeadSliceProperties properties
    {
        get{
            return base.properties as HeadSliceProperties;
        }
    }

    /// <summary>
    /// Picks the head mesh by name ("Normal" or "Pant").
    /// </summary>
    public void SetHeadMesh( string meshName )
    {
        if( currentHeadMesh == meshName )
        {
            return;
        }
        currentHeadMesh = meshName;
        // Behaviour comes with the character issue: swapping the head renderer's mesh.
    }
}
