using UnityEngine;

/// <summary>
/// A number drawn in 3-D pixel digits that counts towards the value it is given.
/// </summary>
public class NumericCounter : MonoBehaviour
{
    // Where the value counted to comes from: desiredValue as its owner sets it, customDesiredValue,
    // the run's score, or the coins the player holds less those still flying to the counter.
    public enum ValueSource { DesiredValue, CustomDesiredValue, Score, Coins }
    public ValueSource valueSource;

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
    // An extra copy of the number drawn that fraction larger around the same anchor; 0 draws none.
    public float alsoDrawAtScale;
    // Width of the last number drawn, in units of fontSize.
    public float lastSetTotalWidth;

    // The value shown while counting, and the text drawn for it this frame ("" when none).
    public float currentValue;
    public string shownText = "";

    MaterialPropertyBlock colorProperties;

    /// <summary>
    /// Shows the desired value at once instead of counting to it.
    /// </summary>
    public void Reset()
    {
        UpdateDesiredValue();
        currentValue = desiredValue;
    }

    void UpdateDesiredValue()
    {
        switch (valueSource)
        {
            case ValueSource.CustomDesiredValue:
                desiredValue = customDesiredValue;
                break;
            case ValueSource.Score:
                desiredValue = Score.effectiveScore;
                break;
            case ValueSource.Coins:
                desiredValue = Inventory.Instance.Coins.Value - Game.Instance.transientCollectedCoinValue;
                break;
        }
    }

    void Update()
    {
        UpdateDesiredValue();
        // Counts at 8 times the remaining difference a second, and never slower than 10 a second,
        // so a jump of any size lands in well under a second.
        float speed = Mathf.Max(10f, Mathf.Abs(desiredValue - currentValue) * 8f);
        currentValue = Mathf.MoveTowards(currentValue, desiredValue, speed * Game.unscaledDeltaTime);
    }

    void OnDisable()
    {
        shownText = "";
    }

    // The text of a value: the digits, a decimal point useDecimalPointAtIndex digits from the right
    // (5 with index 1 gives "0.5"), and a leading minus.
    string TextForValue(int value)
    {
        string digits = Mathf.Abs(value).ToString();
        if (useDecimalPointAtIndex > 0)
        {
            digits = digits.PadLeft(useDecimalPointAtIndex + 1, '0');
            digits = digits.Insert(digits.Length - useDecimalPointAtIndex, ".");
        }
        return value < 0 ? "-" + digits : digits;
    }

    void LateUpdate()
    {
        shownText = "";
        int value = Mathf.RoundToInt(currentValue);
        if ((value == 0 && !drawZero) || fontSize <= 0f || alpha <= 0f)
        {
            return;
        }

        // As FontRenderer, nothing is drawn until every glyph's mesh exists.
        PCFFont font = PCFFont.Instance;
        string text = TextForValue(value);
        float width = 0f;
        for (int i = 0; i < text.Length; i++)
        {
            if (font.ReferenceMesh(text[i]) == null)
            {
                return;
            }
            width += font.GetDWidthForGlyph(text[i]);
        }
        shownText = text;
        lastSetTotalWidth = width / font.size;

        if (colorProperties == null)
        {
            colorProperties = new MaterialPropertyBlock();
        }
        colorProperties.SetColor("_Color", insideColor);
        colorProperties.SetColor("_OutlineColor", GlobalReferences.Instance.defaultTextOutline);

        Material material = GlobalReferences.GetDefaultFontMaterialForLayer(gameObject.layer);
        // Partial alpha switches to the dithered cutout material, as FontRenderer does.
        if (material != null && alpha < 1f)
        {
            material = GlobalReferences.Instance.GetCuttoutVersionOfMaterial(material);
            colorProperties.SetTexture("_DitherTex", GlobalReferences.Instance.ditherTexture);
            colorProperties.SetTexture("_CuttoutMask", GlobalReferences.Instance.blankTexture);
            colorProperties.SetFloat("_CuttoutMaskScalar", Mathf.InverseLerp(1, 0, alpha));
        }

        // The line is shifted left by alignment of its width and down as FontRenderer centres a
        // 10-texel line.
        float texelsToUnits = fontSize / font.size;
        Vector3 lineOffset = new Vector3(-width * alignment, -(1f - 0.5f - 0.1875f) * 10f, 0f);
        DrawText(text, Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * texelsToUnits), lineOffset, material);
        if (alsoDrawAtScale > 0f)
        {
            DrawText(text, Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * texelsToUnits * (1f + alsoDrawAtScale)), lineOffset, material);
        }
    }

    void DrawText(string text, Matrix4x4 scale, Vector3 position, Material material)
    {
        PCFFont font = PCFFont.Instance;
        Matrix4x4 matrix = transform.localToWorldMatrix * scale;
        for (int i = 0; i < text.Length; i++)
        {
            SceneRender.DrawMesh(font.ReferenceMesh(text[i]), matrix * Matrix4x4.TRS(position, Quaternion.identity, Vector3.one), material, gameObject.layer, null, 0, colorProperties, castShadows, false);
            position.x += font.GetDWidthForGlyph(text[i]);
        }
    }
}
