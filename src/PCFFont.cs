using System;
using System.Collections.Generic;
using System.Threading;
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
        // x is the left bearing, y the baseline offset of the bottom row (minus the descent).
        public Rect bbx;
        public int dwidth;
        // One flag per pixel, rows from the top.
        public bool[] pixels;
        public PCFFontTriangulationWork work;
    }

    // X11's misc-fixed 6x10 (public domain, ISO 10646 encoded): its 10-pixel line is the line
    // height the text layout assumes.
    const string FontFile = "6x10";

    // PCF table types and format bits.
    const int PCF_PROPERTIES = 1 << 0;
    const int PCF_METRICS = 1 << 2;
    const int PCF_BITMAPS = 1 << 3;
    const int PCF_BDF_ENCODINGS = 1 << 5;
    const int PCF_GLYPH_PAD_MASK = 3;
    const int PCF_BYTE_MASK = 1 << 2;
    const int PCF_BIT_MASK = 1 << 3;
    const int PCF_COMPRESSED_METRICS = 0x100;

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

    // Every code point of the font in ascending order; the first processedCount have meshes.
    List<int> codepoints = new List<int>();
    int processedCount;
    int defaultChar;

    PCFFont()
    {
        sharedMaterial = new Material();
        sharedMaterial.name = "PCFFont";
        sharedMaterial_Flyback = new Material();
        sharedMaterial_Flyback.name = "PCFFont_Flyback";

        Load(((TextAsset)Resources.Load(FontFile)).bytes);

        codepoints.AddRange(glyphs.Keys);
        codepoints.Sort();
        // Each glyph is triangulated on a worker thread; Update turns the results into meshes.
        foreach (int codepoint in codepoints)
        {
            PCFFontTriangulationWork work = new PCFFontTriangulationWork();
            work.font = this;
            work.codepoint = codepoint;
            glyphs[codepoint].work = work;
            ThreadPool.QueueUserWorkItem(work.TriangulateMeshThread);
        }
    }

    static int ReadInt32(byte[] data, int at, bool msbFirst)
    {
        return msbFirst ? data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3]
                        : data[at] | data[at + 1] << 8 | data[at + 2] << 16 | data[at + 3] << 24;
    }

    static int ReadInt16(byte[] data, int at, bool msbFirst)
    {
        return (short)(msbFirst ? data[at] << 8 | data[at + 1] : data[at] | data[at + 1] << 8);
    }

    // Reads the header's table of contents (always least significant byte first), then the
    // tables. Each table starts with its own format word, which gives its byte order.
    void Load(byte[] data)
    {
        Dictionary<int, int> tableOffsets = new Dictionary<int, int>();
        int tableCount = ReadInt32(data, 4, false);
        for (int i = 0; i < tableCount; i++)
        {
            tableOffsets[ReadInt32(data, 8 + i * 16, false)] = ReadInt32(data, 8 + i * 16 + 12, false);
        }

        // Properties: name offset, string flag and value per property, padded to 4 bytes, then
        // the string pool. Only PIXEL_SIZE is used.
        int at = tableOffsets[PCF_PROPERTIES];
        int format = ReadInt32(data, at, false);
        bool msb = (format & PCF_BYTE_MASK) != 0;
        int propertyCount = ReadInt32(data, at + 4, msb);
        int strings = at + 8 + propertyCount * 9 + ((propertyCount & 3) == 0 ? 0 : 4 - (propertyCount & 3)) + 4;
        for (int i = 0; i < propertyCount; i++)
        {
            int property = at + 8 + i * 9;
            int nameStart = strings + ReadInt32(data, property, msb);
            int nameEnd = Array.IndexOf(data, (byte)0, nameStart);
            if (System.Text.Encoding.ASCII.GetString(data, nameStart, nameEnd - nameStart) == "PIXEL_SIZE")
            {
                size = ReadInt32(data, property + 5, msb);
            }
        }

        // Metrics: left and right bearing, advance, ascent and descent per glyph; compressed as
        // bytes offset by 0x80, or as 16-bit values followed by an attributes word.
        at = tableOffsets[PCF_METRICS];
        format = ReadInt32(data, at, false);
        msb = (format & PCF_BYTE_MASK) != 0;
        bool compressed = (format & PCF_COMPRESSED_METRICS) != 0;
        int glyphCount = compressed ? ReadInt16(data, at + 4, msb) & 0xFFFF : ReadInt32(data, at + 4, msb);
        Glyph[] byIndex = new Glyph[glyphCount];
        for (int i = 0; i < glyphCount; i++)
        {
            int[] metrics = new int[5];
            for (int j = 0; j < 5; j++)
            {
                metrics[j] = compressed ? data[at + 6 + i * 5 + j] - 0x80 : ReadInt16(data, at + 8 + i * 12 + j * 2, msb);
            }
            Glyph glyph = new Glyph();
            glyph.bbx.x = metrics[0];
            glyph.bbx.y = -metrics[4];
            glyph.bbx.width = metrics[1] - metrics[0];
            glyph.bbx.height = metrics[3] + metrics[4];
            glyph.dwidth = metrics[2];
            byIndex[i] = glyph;
        }

        // Bitmaps: an offset per glyph, four sizes (one per padding), then the bits. Rows are
        // padded to the glyph pad; when byte and bit order differ, bytes are swapped within
        // each scan unit.
        at = tableOffsets[PCF_BITMAPS];
        format = ReadInt32(data, at, false);
        msb = (format & PCF_BYTE_MASK) != 0;
        bool msbBit = (format & PCF_BIT_MASK) != 0;
        int pad = 1 << (format & PCF_GLYPH_PAD_MASK);
        int scanUnit = 1 << ((format >> 4) & 3);
        int bitmapCount = ReadInt32(data, at + 4, msb);
        int bits = at + 8 + bitmapCount * 4 + 16;
        for (int i = 0; i < bitmapCount && i < glyphCount; i++)
        {
            Glyph glyph = byIndex[i];
            int width = glyph.bbx.width;
            int height = glyph.bbx.height;
            int rowBytes = ((width + 7) / 8 + pad - 1) / pad * pad;
            int start = bits + ReadInt32(data, at + 8 + i * 4, msb);
            glyph.pixels = new bool[Mathf.Max(0, width * height)];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int byteIndex = x >> 3;
                    if (msb != msbBit) { byteIndex ^= scanUnit - 1; }
                    int bit = msbBit ? 7 - (x & 7) : x & 7;
                    glyph.pixels[y * width + x] = (data[start + y * rowBytes + byteIndex] >> bit & 1) != 0;
                }
            }
        }

        // Encodings: a byte1 x byte2 grid of glyph indices (0xFFFF for none); the code point is
        // byte1 * 256 + byte2. Each code point gets its own glyph, as each gets its own mesh.
        at = tableOffsets[PCF_BDF_ENCODINGS];
        format = ReadInt32(data, at, false);
        msb = (format & PCF_BYTE_MASK) != 0;
        int minByte2 = ReadInt16(data, at + 4, msb);
        int maxByte2 = ReadInt16(data, at + 6, msb);
        int minByte1 = ReadInt16(data, at + 8, msb);
        int maxByte1 = ReadInt16(data, at + 10, msb);
        defaultChar = ReadInt16(data, at + 12, msb) & 0xFFFF;
        for (int byte1 = minByte1; byte1 <= maxByte1; byte1++)
        {
            for (int byte2 = minByte2; byte2 <= maxByte2; byte2++)
            {
                int cell = (byte1 - minByte1) * (maxByte2 - minByte2 + 1) + byte2 - minByte2;
                int index = ReadInt16(data, at + 14 + cell * 2, msb) & 0xFFFF;
                if (index != 0xFFFF && index < glyphCount)
                {
                    Glyph glyph = new Glyph();
                    glyph.bbx = byIndex[index].bbx;
                    glyph.dwidth = byIndex[index].dwidth;
                    glyph.pixels = byIndex[index].pixels;
                    glyphs[byte1 << 8 | byte2] = glyph;
                }
            }
        }
    }

    // A code point the font lacks is drawn with the font's default character.
    Glyph FindGlyph(int codepoint)
    {
        Glyph glyph;
        if (glyphs.TryGetValue(codepoint, out glyph) || glyphs.TryGetValue(defaultChar, out glyph))
        {
            return glyph;
        }
        return null;
    }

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
        Glyph glyph = FindGlyph(codepoint);
        return glyph != null ? glyph.dwidth : 0;
    }

    /// <summary>
    /// True once every glyph up to codepoint has its mesh.
    /// </summary>
    public bool HasProcessedGlyph(int codepoint)
    {
        return processedCount == codepoints.Count || codepoints[processedCount] > codepoint;
    }

    /// <summary>
    /// x and y count from the bottom left of the glyph's box; outside the box nothing is filled.
    /// </summary>
    public bool IsPointFilledForGlyph(int codepoint, int x, int y)
    {
        Rect bbx = GetBBXForGlyph(codepoint);
        if (x < 0 || y < 0 || x >= bbx.width || y >= bbx.height) { return false; }
        return glyphs[codepoint].pixels[(bbx.height - 1 - y) * bbx.width + x];
    }

    public Mesh ReferenceMesh(int codepoint)
    {
        Glyph glyph = FindGlyph(codepoint);
        return glyph != null ? glyph.work.mesh : null;
    }

    /// <summary>
    /// Collects finished glyph triangulations; called once a frame by Game.
    /// </summary>
    public void Update()
    {
        // Meshes are made here, on the main thread, as the workers finish; processedCount then
        // moves past each glyph in code point order that has its mesh. Normals and uvs stay in
        // the work: the engine stand-in's Mesh keeps vertices and triangles only.
        for (int i = processedCount; i < codepoints.Count; i++)
        {
            PCFFontTriangulationWork work = glyphs[codepoints[i]].work;
            if (work.mesh == null && work.isDone)
            {
                work.mesh = new Mesh();
                work.mesh.name = "Glyph " + codepoints[i];
                work.mesh.vertices = work.vertsArray;
                work.mesh.triangles = work.indicesArray;
            }
            if (i == processedCount && work.mesh != null)
            {
                processedCount++;
            }
        }
    }
}
