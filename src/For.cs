using System.Collections.Generic;
using UnityEngine;

public static class For
{
    /// <summary>
    /// The direct children of a transform, read from a copy so the loop body may reparent them.
    /// </summary>
    public static IEnumerable<Transform> EachChildTransform(Transform parent)
    {
        var children = new Transform[parent.childCount];
        for (int i = 0; i < children.Length; i++)
        {
            children[i] = parent.GetChild(i);
        }
        return children;
    }
}
