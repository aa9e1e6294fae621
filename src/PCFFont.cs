using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bitmap (PCF) font the 3-D pixel text is built from: each glyph's bitmap and, once
/// triangulated, its extruded mesh.
/// </summary>
public class PCFFont
{
    /// <summary>
    /// A glyph's box in font texels.
    /// </summary>
    public struct Rect
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }

    public class Glyph
    {
        public Rect bbx;
    }

    static PCFFont s_instance;
    public static PCFFont Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new PCFFont();
            }
            return s_instance;
        }
    }

    // Pixel size of the font; 0 until it is loaded.
    public int size;
    public Dictionary<int, Glyph> glyphs = new Dictionary<int, Glyph>();
    public Material sharedMaterial;
    // For text drawn into the world and ground layers.
    public Material sharedMaterial_Flyback;

    public Rect GetBBXForGlyph(int codepoint)
    {
        Glyph glyph;
        return glyphs.TryGetValue(codepoint, out glyph) ? glyph.bbx : default(Rect);
    }

    /// <summary>
    /// How far the pen moves after the glyph, in texels.
    /// </summary>
    public int GetDWidthForGlyph(int codepoint)
    {
        // Behaviour comes with the font issue.
        return 0;
    }

    /// <summary>
    /// True once every glyph up to codepoint has its mesh.
    /// </summary>
    public bool HasProcessedGlyph(int codepoint)
    {
        // Behaviour comes with the font issue.
        return false;
    }

    public bool IsPointFilledForGlyph(int codepoint, int x, int y)
    {
        // Behaviour comes with the font issue.
        return false;
    }

    public Mesh ReferenceMesh(int codepoint)
    {
        // Behaviour comes with the font issue.
        return null;
    }

    /// <summary>
    /// Collects finished glyph triangulations; called once a frame by Game.
    /// </summary>
    public void Update()
    {
        // Behaviour comes with the font issue.
    }
}
