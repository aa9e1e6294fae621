using UnityEngine;

/// <summary>
/// Put on an effect whose particle system must run on unscaled time, so it keeps playing while the
/// game is slowed or paused. The engine's particles simulate nothing here, so there is nothing to
/// advance.
/// </summary>
public class ParticleTimeUnscaled : MonoBehaviour
{
}
