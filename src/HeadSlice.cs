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
        // The face renderers are named after the mesh they show; only the chosen one is on.
        foreach (var meshRenderer in renderers) {
            var faceName = meshRenderer.renderer.name;
            if( faceName == "Normal" || faceName == "Pant" )
            {
                meshRenderer.renderer.enabled = faceName == meshName;
            }
        }
    }
}
