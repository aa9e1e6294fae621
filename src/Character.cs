using UnityEngine;
using System;

/// <summary>
/// A base character model (male or female) that costumes dress.
/// </summary>
public class Character : ScriptableObject
{
    [Serializable]
    public class NamedBodyProperties
    {
    }
}
