using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class FontTests
{
    // Game.Update calls PCFFont.Update each frame; here it is called until the glyphs up to code
    // point max have their meshes.
    static PCFFont FontReadyUpTo(int max)
    {
        PCFFont font = PCFFont.Instance;
        for (int i = 0; i < 10000 && !font.HasProcessedGlyph(max); i++)
        {
            font.Update();
            Thread.Sleep(1);
        }
        Assert.True(font.HasProcessedGlyph(max));
        return font;
    }

    [Fact]
    public void GlyphMeshIsClosedAndItsFrontFaceCoversItsPixels()
    {
        PlayerLoop.Reset();
        PlayerPrefs.DeleteAll();
        PCFFont font = FontReadyUpTo('B');
        PCFFont.Rect box = font.GetBBXForGlyph('B');
        int filled = 0;
        for (int x = 0; x < box.width; x++)
            for (int y = 0; y < box.height; y++)
                if (font.IsPointFilledForGlyph('B', x, y)) filled++;

        Mesh mesh = font.ReferenceMesh('B');
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        float frontArea = 0;
        // Directed edges by position still waiting for their reverse: the face (z 0 to 0.5) and
        // the rim behind it (z 0.5 to 1) are counted apart.
        var open = new[] { new Dictionary<(Vector3, Vector3), int>(), new Dictionary<(Vector3, Vector3), int>() };
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
            if (a.z == 0 && b.z == 0 && c.z == 0) frontArea -= ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) / 2;
            if (a == b || b == c || c == a) continue;
            var edges = open[Mathf.Min(a.z, Mathf.Min(b.z, c.z)) >= 0.5f ? 1 : 0];
            foreach (var e in new[] { (a, b), (b, c), (c, a) })
            {
                int n;
                if (edges.TryGetValue((e.Item2, e.Item1), out n) && n > 0) edges[(e.Item2, e.Item1)] = n - 1;
                else edges[e] = edges.GetValueOrDefault(e) + 1;
            }
        }
        // Facing -z, the front face's area is one per filled pixel.
        Assert.True(filled > 10);
        Assert.Equal(filled, frontArea, 3);
        // The rim is closed; the face is closed but for its back edges, which sit on the rim's
        // front at z 0.5.
        foreach (var e in open[1]) Assert.Equal(0, e.Value);
        foreach (var e in open[0]) Assert.True(e.Value == 0 || (e.Key.Item1.z == 0.5f && e.Key.Item2.z == 0.5f));
    }

    [Fact]
    public void TwoLineTextBalancesItsLinesUnlessTheyAreNearlyEven()
    {
        PlayerLoop.Reset();
        PlayerPrefs.DeleteAll();
        PCFFont font = FontReadyUpTo('z');
        // Every glyph of the font is 6 texels wide and a space 4; a font size equal to the
        // font's pixel size makes one unit one texel.
        float Width(string text, float maxWidth)
        {
            var renderer = new GameObject("Text").AddComponent<FontRenderer>();
            renderer.fontSize = font.size;
            renderer.maxWidth = maxWidth;
            renderer.SetActualText(text);
            renderer.UpdateText();
            Assert.Equal(20, renderer.preferredHeight, 3);
            return renderer.preferredWidth;
        }
        // Wrapped as "tap the step" (68) and "now" (18): balanced to "tap the" (40) / "step now" (46).
        Assert.Equal(46, Width("tap the step now", 70), 3);
        // Wrapped as "stride across a" (86) and "street ledge" (70, over 80% of 86): kept.
        Assert.Equal(86, Width("stride across a street ledge", 86), 3);
    }

    // A scale tag's number reads the same where a comma is the decimal separator: "ab" at 1.5
    // and "c" at 1.
    [Fact]
    public void AScaleTagReadsItsNumberInAnyCulture()
    {
        PlayerLoop.Reset();
        PlayerPrefs.DeleteAll();
        PCFFont font = FontReadyUpTo('z');
        var renderer = new GameObject("Text").AddComponent<FontRenderer>();
        renderer.fontSize = font.size;
        renderer.SetActualText("<scale=1.5>ab</scale>c");
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            renderer.UpdateText();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal(2 * 6 * 1.5f + 6, renderer.preferredWidth, 3);
    }

    [Fact]
    public void TextOrNumberSetWhileGlyphsArePendingIsDrawnOnceTheyAreReady()
    {
        PlayerLoop.Reset();
        PlayerPrefs.DeleteAll();
        // A new font has no glyph mesh until its first Update.
        typeof(PCFFont).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var toast = new GameObject("Toast").AddComponent<FontRendererExtended>();
        toast.objectToInsert = 3;
        toast.SetActualText("{0} steps");
        toast.UpdateText();
        Assert.Equal(0, toast.preferredWidth);

        FontReadyUpTo('}');
        toast.UpdateText();
        // "3 steps": six glyphs of 6 texels and a space of 4.
        Assert.Equal((6 * 6 + 4) * toast.unitsPerFontTexel, toast.preferredWidth, 3);

        // A plain renderer's number changed while its last layout waits for the glyphs of a
        // font still loading is drawn once they are ready.
        var count = new GameObject("Count").AddComponent<FontRenderer>();
        count.numberToInsert = 3;
        count.SetActualText("{0} steps");
        count.UpdateText();
        typeof(PCFFont).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        count.numberToInsert = 12;
        count.UpdateText();
        FontReadyUpTo('}');
        count.UpdateText();
        count.UpdateText();
        Assert.Equal((7 * 6 + 4) * count.unitsPerFontTexel, count.preferredWidth, 3);
    }
}
