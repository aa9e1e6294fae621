using UnityEngine;

/// <summary>
/// A badge renderer with its own materials and a same-sized array for swapped-in variants.
/// </summary>
public class BadgeMaterialTracker
{
    public Renderer mesh;
    public Material[] materials;
    public Material[] alternate;
}
