/*
 * Wraps a layer number, giving its one-bit mask and an explicit int conversion, and sets it on an
 * object and, if asked, on every descendant.
 */
using UnityEngine;

/// <summary>
/// A Unity layer by number.
/// </summary>
public struct Layer
{
    public Layer(int index)
    {
        Index = index;
    }

    public int Index { get; }

    public int Mask
    {
        // Index 10 (Player) gives 1024.
        get { return 1 << Index; }
    }

    public static explicit operator int(Layer layer)
    {
        return layer.Index;
    }

    public void ApplyToObject(GameObject gameObject, bool recursive)
    {
        gameObject.layer = Index;
        if (recursive)
        {
            Transform transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                ApplyToObject(transform.GetChild(i).gameObject, true);
            }
        }
    }
}
