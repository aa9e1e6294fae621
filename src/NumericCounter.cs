using UnityEngine;

/// <summary>
/// A number drawn in 3-D pixel digits that counts towards the value it is given.
/// </summary>
public class NumericCounter : MonoBehaviour
{
    public float desiredValue;
    public float customDesiredValue;
    public bool drawZero;
    // Draws a decimal point this many digits from the right; 0 draws none.
    public int useDecimalPointAtIndex;

    public float fontSize = 1f;
    // 0 is left aligned, 0.5 centred, 1 right aligned.
    public float alignment = 0.5f;
    public float alpha = 1f;
    public Color insideColor = Color.white;
    public bool castShadows = true;
    // Scale of an extra copy drawn over the number; 0 draws none.
    public float alsoDrawAtScale;
    // Width of the last number drawn, in units of fontSize.
    public float lastSetTotalWidth;

    /// <summary>
    /// Shows the desired value at once instead of counting to it.
    /// </summary>
    public void Reset()
    {
        // Behaviour comes with the UI issue.
    }
}
