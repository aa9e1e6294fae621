/*
 * Turns a string into one drawn mesh per glyph, taken from PCFFont.Instance, and supplies its size
 * to Unity UI layout. Update and LateUpdate call UpdateText every frame. When the source text or
 * an inserted value changes, UpdateText formats the string, splits it into words while reading
 * <scale> tags, and wraps the words into lines in newGlyphsToRender.
 * SwapOutGlyphsToRenderIfAllLoaded moves that list into renderingGlyphs only once the font returns
 * a mesh for every glyph. LateUpdate then draws renderingGlyphs with alignment, shrink-to-fit,
 * alpha dithering and per-letter animation curves. The word and scale lists are static scratch
 * space shared by every instance, and the extended subclass swaps in its own text sources and
 * formatting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Globalization;

/// <summary>
/// Replaces UpdateText without calling the base version. Text can come from several translation
/// keys joined by seperationString, and it is formatted with objectToInsert through formatProvider
/// instead of numberToInsert or stringToInsert. A rebuild starts when the text changes, when
/// objectToInsert is a different reference from renderedObject, or when SetDirty is set; the word
/// and line building itself matches the base.
/// </summary>
[ExecuteInEditMode]
public class FontRendererExtended : FontRenderer {
    /// <summary>
    /// Read only when translationKey is null or has an empty Key, since the single key is checked
    /// first.
    /// </summary>
    public TranslationReference[] multiKeys;
    public string seperationString = "\n";
    public IFormatProvider formatProvider;
    /// <summary>
    /// Must be non-null for anything to be shown, because a null value releases the meshes. It is
    /// compared with renderedObject by reference, so assigning a newly boxed value triggers a
    /// rebuild even if that value is equal to the old one.
    /// </summary>
    public object objectToInsert;
    public object renderedObject;
    /// <summary>
    /// Forces one rebuild when nothing else changed. It is cleared only after the glyph waits in
    /// UpdateText have passed, so a set flag survives frames that are still waiting.
    /// </summary>
    public bool SetDirty;

    public void SetMultiKeys(params TranslationReference[] arr) {
        multiKeys = arr;
    }
    
    public override void UpdateText() {
        if (maxWidthInUse < 0 || !Utils.IsAbout(realMaxWidth, maxWidthInUse, 0.1f) || !Utils.IsAbout(realMaxHeight, maxHeightInUse, 0.1f)) {
            ReleaseMeshes();
            maxWidthInUse = realMaxWidth;
            maxHeightInUse = realMaxHeight;
        }

        SwapOutGlyphsToRenderIfAllLoaded();

        var pcfFont = PCFFont.Instance;
        if (pcfFont == null) return;

        string t = null;
        if (this.transform.lossyScale != Vector3.zero)
            t = text;

        if (translationKey != null && !String.IsNullOrEmpty(translationKey.Key)) {
            t = translationKey.Translation;
        } else if (multiKeys != null && multiKeys.Length > 0) {
            // For example, two keys that translate to "A" and "B" with the default separator give
            // "A\nB". The '\n' then forces a line break, which lays the text out as two lines.
            t = string.Join(seperationString, Array.ConvertAll(multiKeys, x=>x.Translation));
        } else {
            t = text;
            translationKey = null;
        }

        if (t != renderingText || objectToInsert != renderedObject || SetDirty) {
            // Besides empty text, a null objectToInsert also hides the text here, unlike the base
            // class.
            if (String.IsNullOrEmpty(t) || objectToInsert == null) {
                ReleaseMeshes();
                return;
            }

            var maxCodePoint = 0;
            for (var i = 0; i < t.Length; i++) maxCodePoint = Mathf.Max(maxCodePoint, t[i]);
            if (!pcfFont.HasProcessedGlyph(maxCodePoint)) return;
            if (newGlyphsToRender.Count > 0) return;
            // Stored only past the waits above, so a change made while glyphs are pending is
            // built on a later frame.
            renderingText = t;
            renderedObject = objectToInsert;
            SetDirty = false;

            try {
                // A null formatProvider makes String.Format use the current culture. If formatting
                // throws, t keeps the unformatted translation and layout goes on with it.
                t = String.Format(formatProvider, t, objectToInsert);
            } catch (Exception e) {
            }

            layoutWords.Clear();
            var word = new Word(0);
            scalePropertyStack.Clear();
            for (var index = 0; index < t.Length; index++) {
                // From here to the end of the method, the steps are the same as in the base
                // UpdateText, including the <scale> tag handling and the word splitting.
                var ch = t[flip ? (t.Length - 1 - index) : index];
                var whitespace = this.IsWhitespace(ch);
                var glyphWidth = pcfFont.GetDWidthForGlyph(ch);

                if (Utils.StartsWithFromIndex(t, index, "<scale=")) {
                    index += "<scale=".Length;
                    var numStart = index;
                    for (; index < t.Length && t[index] != '>'; index++) { 
                        /* do nothing */
                    }
                    if (numStart == index) {
                        scalePropertyStack.Add(1);
                    } else {
                        scalePropertyStack.Add(float.Parse(t.Substring(numStart, (index - numStart)), CultureInfo.InvariantCulture));
                    }
                    continue;
                }
                if (Utils.StartsWithFromIndex(t, index, "</scale>")) {
                    if (scalePropertyStack.Count > 0) {
                        scalePropertyStack.RemoveAt(scalePropertyStack.Count - 1);
                    }
                    index += "</scale>".Length - 1;
                    continue;
                }

                var effectiveFontScale = 1.0f;
                if (scalePropertyStack.Count > 0) {
                    effectiveFontScale *= scalePropertyStack[scalePropertyStack.Count - 1];
                }
                
                if (!whitespace) {
                    if (word.onePastLastGlyph >= 0) {
                        layoutWords.Add(word);
                        word = new Word(newGlyphsToRender.Count);
                    }
                    var unicodeCategory = Char.GetUnicodeCategory(ch);
                    if (unicodeCategory != UnicodeCategory.Control && unicodeCategory != UnicodeCategory.Format) {
                        var glyph = new GlyphToRender();
                        glyph.scale = effectiveFontScale; 
                        if (glyphWidth >= (10 + 6)) glyph.scale *= 0.8f;
                        glyph.codepoint = ch;
                        glyph.positionRelativeToWord = Vector3.right * word.totalWidth;
                        newGlyphsToRender.Add(glyph);
                        word.maxScale = Mathf.Max(word.maxScale, effectiveFontScale);
                        word.totalWidth += glyphWidth * glyph.scale;
                    }
                }
                
                if (whitespace && word.onePastLastGlyph < 0) {
                    word.onePastLastGlyph = newGlyphsToRender.Count;
                }

                if (ch == '\n') {
                    word.forceLineBreaks += 1;
                }

                if (ch == ' ' && word.forceLineBreaks == 0) {
                    word.spaceWidth += 4 * effectiveFontScale;
                }
            }
            
            // Text made only of whitespace or tags builds no glyphs, and the swap never runs on an
            // empty list, so the shown glyphs are cleared here directly.
            if (newGlyphsToRender.Count == 0) renderingGlyphs.Clear();

            word.onePastLastGlyph = newGlyphsToRender.Count;
            layoutWords.Add(word);
            var maxPossibleLineLength = realMaxWidth;
            newFontTexelBounds = LayoutGlyphs(newGlyphsToRender, layoutWords, maxPossibleLineLength);
            newFontTexelBounds.z = this.thickness;
            if (colliderBounds != null) {
                colliderBounds.size = localBoundsSize;
                colliderBounds.center = localCenterPosition;
            }
            SwapOutGlyphsToRenderIfAllLoaded();
        }
    }
}

/// <summary>
/// Implements ILayoutElement so Unity UI layout can read the preferred size of the laid-out text.
/// Layout is measured in font texels and converted to world units through unitsPerFontTexel.
/// </summary>
[ExecuteInEditMode]
public class FontRenderer : MonoBehaviour, ILayoutElement {
    /// <summary>
    /// A run of glyphs from firstGlyph up to onePastLastGlyph, together with the whitespace that
    /// follows it. spaceWidth and forceLineBreaks describe that trailing whitespace, which is
    /// applied after the word during line layout. onLine is written back by PlaceWordsInLine.
    /// </summary>
    public struct Word {
        public float maxScale;
        public float spaceWidth;
        public float totalWidth;
        public int firstGlyph;
        public int onePastLastGlyph;
        public int extraSpaces;
        public int forceLineBreaks;
        public int onLine;

        /// <summary>
        /// onePastLastGlyph starts at -1 to mark the word as open. The first whitespace character
        /// closes the word, and the next visible character then commits it to the word list.
        /// </summary>
        public Word(int first) {
            totalWidth = 0.0f;
            onePastLastGlyph = -1;
            firstGlyph = first;
            extraSpaces = forceLineBreaks = 0;
            onLine = 0;
            spaceWidth = 0;
            maxScale = 0;
        }
    }

    /// <summary>
    /// positionRelativeToWord is the x offset from the start of its word, in texels. position is
    /// the final laid-out position, which the draw matrix later converts to world space. scale
    /// multiplies the glyph mesh.
    /// </summary>
    public struct GlyphToRender {
        public int codepoint;
        public Vector3 positionRelativeToWord;
        public Vector3 position;
        public float scale;
    }

    /// <summary>
    /// These lists are static and so shared by every renderer. Each build clears them before use,
    /// which works because a build runs start to finish inside a single Unity callback on the main
    /// thread.
    /// </summary>
    protected static List<Word> layoutWords = new List<Word>();
    protected static List<float> scalePropertyStack = new List<float>();

    /// <summary>
    /// Created lazily on the first draw and reused on every later frame for colour and dither
    /// settings.
    /// </summary>
    private MaterialPropertyBlock colorProperties;
    public bool castShadows = true;
    public bool recieveShadows = false;
    public bool changeBlackToDefaultOutlineColour = true;

    /// <summary>
    /// renderingText is the source string of the last build. Setting it to null, as ReleaseMeshes
    /// does, forces the next UpdateText to rebuild.
    /// </summary>
    protected string text;
    protected string renderingText;

    /// <summary>
    /// Fills the {0} placeholder of the text when stringToInsert is empty. renderingInstertedNumber
    /// keeps the value used by the last build so that a change can be detected.
    /// </summary>
    public int numberToInsert = 0;
    protected int renderingInstertedNumber = 0;

    /// <summary>
    /// When this is non-empty it is used for formatting instead of numberToInsert.
    /// renderingInsertedString keeps the last value built.
    /// </summary>
    public string stringToInsert;
    protected string renderingInsertedString;

    public TranslationReference translationKey;
    public float alpha = 1.0f;

    public Color color = Color.white;
    public Color outlineColor = Color.black;
    /// <summary>
    /// Per axis, the fraction of the text box that sits before the origin. For example, an x value
    /// of 0.5 centres each line and 0 starts each line at the origin.
    /// </summary>
    public Vector3 alignment = new Vector3(0.5f, 0.5f, 0.5f);
    public float fontSize = 1.0f;
    public float thickness = 2;

    public float verticalSpacingOffset = 0.0f;
    /// <summary>
    /// Measured in font texels. It is used only when no rect transform is set, and 0 leaves the
    /// width unlimited.
    /// </summary>
    public float maxWidth = 0;
    /// <summary>
    /// Only the value 1 is acted on: it removes the width limit so that the text never wraps.
    /// </summary>
    public int maxLines = 0;
    /// <summary>
    /// Despite its name, this rect also supplies the height limit used by realMaxHeight.
    /// </summary>
    public RectTransform useRectTransformAsMaxWidth = null;
    /// <summary>
    /// When set, LateUpdate also shrinks text that is taller than realMaxHeight. LayoutGlyphs may
    /// also keep a wrapped two-line text on a single line when that needs less shrinking.
    /// </summary>
    public bool scaleToFitWithinHeight = false;

    /// <summary>
    /// When present, the collider's size and centre are set to the text bounds on every rebuild.
    /// </summary>
    public BoxCollider colliderBounds = null;

    /// <summary>
    /// Delay in unscaled seconds between the start of one letter's animation and the next. A
    /// negative value keeps the same delay but runs the letters from last to first.
    /// </summary>
    public float animateInTimePerLetter = 0.0f;
    public AnimationCurve yPosAnimateIn;
    public AnimationCurve yPosAnimateOut;
    public AnimationCurve xScaleAnimateIn;
    public AnimationCurve yScaleAnimateIn;
    public bool animateInOnEnable = false;
    public GameObject disableGameObjectWhenFullyAnimatedOut;
    /// <summary>
    /// Double buffer: renderingGlyphs is drawn while newGlyphsToRender is built. The two lists
    /// exchange objects in SwapOutGlyphsToRenderIfAllLoaded, so neither reference should be held
    /// onto.
    /// </summary>
    protected List<GlyphToRender> renderingGlyphs = new List<GlyphToRender>();
    protected List<GlyphToRender> newGlyphsToRender = new List<GlyphToRender>();

    /// <summary>
    /// Text bounds in texels: x is the widest line, y is the total height as a negative number, and
    /// z is the thickness. currentFontTexelBounds matches renderingGlyphs and is replaced at the
    /// swap.
    /// </summary>
    protected Vector3 newFontTexelBounds = Vector3.zero;
    protected Vector3 currentFontTexelBounds = Vector2.zero;

    /// <summary>
    /// The default of -1000 puts the start of the animation far in the past, so the progress clamps
    /// to the end of the curve and the text shows as fully animated in. An animate-out start of 0
    /// or less means no animate-out is running.
    /// </summary>
    [NonSerialized] public float animateInStartingAtUnscaledTime = -1000.0f;
    [NonSerialized] public float animateOutStartingAtUnscaledTime = -1000.0f;

    public bool flip = false;

    // See if we reference a recttransform that changes size.
    protected float maxWidthInUse = -1;
    protected float maxHeightInUse = -1;

    private bool faceCamera = false;

    public float minWidth {
        get { return 0; }
    }

    /// <summary>
    /// Reported in world units from the bounds of the shown glyphs, so it only changes after a
    /// swap. For example, a 40-texel-wide text with 0.1 units per texel reports 4.
    /// </summary>
    public float preferredWidth {
        get {
            return Utils.Abs(currentFontTexelBounds.x) * unitsPerFontTexel;
        }
    }

    /// <summary>
    /// Unity UI treats -1 as not set, so this text never takes up extra space in a layout group.
    /// </summary>
    public float flexibleWidth => -1;

    public float minHeight {
        get { return 0; }
    }

    public float preferredHeight {
        get {
            return Utils.Abs(currentFontTexelBounds.y) * unitsPerFontTexel;
        }
    }


    public float flexibleHeight => -1;

    public int layoutPriority => -1;

    /// <summary>
    /// Empty because the preferred sizes are read straight from the current bounds.
    /// </summary>
    public void CalculateLayoutInputHorizontal() {
    }

    public void CalculateLayoutInputVertical() {
    }

    /// <summary>
    /// Clearing translationKey makes the next UpdateText use this raw text instead of a
    /// translation.
    /// </summary>
    public void SetActualText(string value) {
        translationKey = null;
        text = value;
    }

    /// <summary>
    /// For example, a fontSize of 1 with a font size of 10 gives 0.1 world units per texel. If
    /// there is no font instance, the fallback size is 10.
    /// </summary>
    public float unitsPerFontTexel {
        get {
            var magicReferenceUnityFontSize = 10.0f;
            if (PCFFont.Instance != null) {
                magicReferenceUnityFontSize = PCFFont.Instance.size;
            }
            return fontSize / magicReferenceUnityFontSize;
        }
    }

    /// <summary>
    /// Covers only the delay between letters, not the length of the animation curves. For example,
    /// a delay of 0.05 over a 20-character translation gives 1 second.
    /// </summary>
    public float EstimateAnimateTime() {
        return animateInTimePerLetter * translationKey.Translation.Length;
    }

    /// <summary>
    /// A rect width is converted to texels. For example, a width of 5 units at 0.1 units per texel
    /// gives a limit of 50 texels. Without a rect or a maxWidth, the limit of 1000000 is so large
    /// that text practically never wraps.
    /// </summary>
    public float realMaxWidth {
        get {
            if (useRectTransformAsMaxWidth != null && PCFFont.Instance != null) {
                return Utils.Abs(useRectTransformAsMaxWidth.rect.size.x) / unitsPerFontTexel;
            }
            if (maxWidth > 0) return maxWidth;
            return 1000000;
        }
    }

    /// <summary>
    /// Has no fixed-value fallback like maxWidth; without a rect the limit is 1000000.
    /// </summary>
    public float realMaxHeight {
        get {
            if (useRectTransformAsMaxWidth != null && PCFFont.Instance != null) {
                return Utils.Abs(useRectTransformAsMaxWidth.rect.size.y) / unitsPerFontTexel;
            }
            return 1000000;
        }
    }

    /// <summary>
    /// Start, Update and LateUpdate all call UpdateText. The change checks make the repeated calls
    /// cheap when nothing changed, and the call in LateUpdate picks up values that other scripts
    /// set during Update.
    /// </summary>
    private void Start() {
        UpdateText();
    }

    private void Update() {
        UpdateText();
    }

    /// <summary>
    /// Called when inspector values change. Releasing first sets renderingText to null, so settings
    /// such as alignment or spacing are laid out again even when the text itself is the same.
    /// </summary>
    private void OnValidate() {
        ReleaseMeshes();
        UpdateText();
    }

    /// <summary>
    /// Writes final positions for the words in [firstWord, onePastLastWord). Glyphs outside that
    /// range keep their earlier positions.
    /// </summary>
    private void PlaceWordsInLine(List<GlyphToRender> glyphs, List<Word> words, int firstWord, int onePastLastWord, float lineHeight, int lineIndex, float lineWidth) {
        var pcfFont = PCFFont.Instance;

        var offset = new Vector3(-lineWidth * alignment.x, -(lineHeight + verticalSpacingOffset) * lineIndex, 0);
        for (var wordIndex = firstWord; wordIndex < onePastLastWord; wordIndex++) {
            var word = words[wordIndex];
            for (var glyphIndex = word.firstGlyph; glyphIndex < word.onePastLastGlyph; glyphIndex++) {
                var glyph = glyphs[glyphIndex];
                glyph.position = glyph.positionRelativeToWord + offset;
                glyphs[glyphIndex] = glyph;
            }
            word.onLine = lineIndex;
            words[wordIndex] = word;
            // The last word's trailing space is left out here, which keeps it from shifting the
            // alignment of the line.
            offset.x += word.totalWidth;
            if (wordIndex < onePastLastWord - 1) {
                offset.x += word.spaceWidth;
            }
        }
    }

    /// <summary>
    /// Adds the word widths and the spaces between words, without the last word's trailing space.
    /// For example, widths 20 and 30 with 4-texel spaces give 54. The loop also stops at
    /// words.Count.
    /// </summary>
    private float LengthOfLine(List<Word> words, int firstWord, int onePastLastWord) {
        float lengthOfLine = 0;
        for (var wordIndex = firstWord; wordIndex < onePastLastWord && wordIndex < words.Count; wordIndex++) {
            var word = words[wordIndex];
            lengthOfLine += word.totalWidth;
            if (wordIndex < onePastLastWord - 1) {
                lengthOfLine += word.spaceWidth;
            }
        }
        return lengthOfLine;
    }

    // Lays out the glyphs in the word according to the allowed maximum width. Returns the text bounds.
    protected Vector3 LayoutGlyphs(List<GlyphToRender> glyphs, List<Word> words, float maxPossibleLineLength) {
        // A single-line limit simply removes the width limit. LateUpdate then shrinks the text
        // instead of wrapping it.
        if (maxLines == 1) {
            maxPossibleLineLength = float.MaxValue;
        }

        int forcedLines;
        int forcedLineBreaks;
        var bounds = LayoutGlyphsInternal(glyphs, words, maxPossibleLineLength, out forcedLines, out forcedLineBreaks);

        // Two lines with no '\n' in the text means the line break came from wrapping. Only that
        // case is rebalanced or re-checked for a fit on one line.
        if (forcedLines == 2 && forcedLineBreaks == 0) {
            if (scaleToFitWithinHeight && realMaxHeight > 0) {
                // For example, a height limit of 15 with a wrapped height of 20 gives 0.75. A
                // width limit of 100 with a one-line length of 120 gives 0.83. Since 0.83 is
                // larger, one line needs less shrinking and is kept.
                var scaleToFitIfOnlyHeightConstrained = Mathf.Min(1, realMaxHeight / -bounds.y);
                var scaleToFitIfOnlyWidthConstrained = Mathf.Min(1, maxPossibleLineLength / LengthOfLine(words, 0, words.Count));

                // The single-line layout is returned as it is; LateUpdate later scales it down to
                // fit the width.
                if (scaleToFitIfOnlyWidthConstrained > scaleToFitIfOnlyHeightConstrained) {
                    return LayoutGlyphsInternal(glyphs, words, float.MaxValue, out forcedLines, out forcedLineBreaks);
                }
            }

            // Despite the name, this ends up as the index of the first word on the second line,
            // which is the break position. LengthOfLine(0, it) is then the first line.
            int lastWordOfFirstLine = 0;
            for (var i = 0; i < words.Count; i++) {
                if (words[i].onLine > 0) {
                    lastWordOfFirstLine = i;
                    break;
                }
            }
            
            var firstLineLength = LengthOfLine(words, 0, lastWordOfFirstLine);
            var secondLineLength = LengthOfLine(words, lastWordOfFirstLine, words.Count);

            // For example, with a first line of 100 and a second line of 20, 20 is less than 80,
            // so balancing is tried.
            if (secondLineLength < firstLineLength * 0.8f) {
                // We can try to balance the lines by shifting a few glyphs to the second line.
                // Because this is expensive we only do it if it's significant.
                int bestLineBreakChoice = lastWordOfFirstLine;

                float bestLineWidthDelta = firstLineLength - secondLineLength;
                // Moves the break one word earlier on each step. Continuing the example, first 70
                // and second 50 gives a delta of 20, which becomes the best. Then first 40 and
                // second 80 gives -40, which is not better, and the loop stops because the delta
                // is negative.
                for (var i = lastWordOfFirstLine - 1; i > 0; i--) {
                    var firstLineLengthAttempt = LengthOfLine(words, 0, i);
                    var secondLineLengthAttempt = LengthOfLine(words, i, words.Count);

                    float delta = firstLineLengthAttempt - secondLineLengthAttempt;
                    if (Utils.Abs(delta) < bestLineWidthDelta) {
                        bestLineWidthDelta = delta;
                        bestLineBreakChoice = i;
                    }

                    if (delta < 0) {
                        // Don't balance so much that the first line becomes the second line
                        break;
                    }
                }

                // Applies the chosen break by forcing a line break after the word before it, then
                // lays the text out again with the same width limit.
                if (bestLineBreakChoice != lastWordOfFirstLine) {
                    var word = words[bestLineBreakChoice - 1];
                    word.forceLineBreaks = 1;
                    words[bestLineBreakChoice - 1] = word;
                    bounds = LayoutGlyphsInternal(glyphs, words, maxPossibleLineLength, out forcedLines, out forcedLineBreaks);
                    word = words[bestLineBreakChoice];
                    word.forceLineBreaks = 0;
                    words[bestLineBreakChoice - 1] = word;
                }
            }
        }

        return bounds;
    }

    /// <summary>
    /// Fills lines greedily from left to right and returns the text bounds. lines receives the
    /// number of line steps taken, and forcedLineBreaks receives the total of the words' own break
    /// counts.
    /// </summary>
    private Vector3 LayoutGlyphsInternal(List<GlyphToRender> glyphs, List<Word> words, float maxPossibleLineLength, out int lines, out int forcedLineBreaks) {
        // Not a completely accurate modeling of the semantics of text... 
        // Expects words to be their final size, at this point.
        var pcfFont = PCFFont.Instance;

        int wordIndex = 0;
        int firstWordOnLine = 0;
        float lineLengthSoFar = 0.0f;
        float maxLineLengthSoFar = 0.0f;

        int linesAfterForcedBreaks = 0;

        // All lines share one height, taken from the whole glyph set, so a single tall glyph
        // raises every line.
        var highestLine = HighestLine(glyphs);

        forcedLineBreaks = 0;

        for (var i = 0; i < words.Count; i++) {
            var word = words[i];
            // The space in front of a word is the previous word's trailing space. For example, a
            // 20-texel line, a 4-texel space and a 30-texel word give 54.
            var lineWidthWithWord = lineLengthSoFar + word.totalWidth;
            if (i > firstWordOnLine) {
                lineWidthWithWord += words[i - 1].spaceWidth;
            }

            var shouldForceLineBreak = word.forceLineBreaks;
            forcedLineBreaks += shouldForceLineBreak;

            if (lineWidthWithWord > maxPossibleLineLength) {
                if (firstWordOnLine == i) {
                    // This word alone is too large to fit the maximum width. So it gets its own line.
                    // Force another one afterwards, because there can be no others in this line anyway
                    shouldForceLineBreak = Mathf.Max(shouldForceLineBreak, 1);
                    lineLengthSoFar = lineWidthWithWord;
                } else {
                    // Don't include this word in the line, because it already has joyousOccupants.
                    maxLineLengthSoFar = Mathf.Max(maxLineLengthSoFar, lineLengthSoFar);
                    // Places the earlier words and starts a new line with this word. The check for
                    // a forced break below can then also close this new line at once.
                    PlaceWordsInLine(glyphs, words, firstWordOnLine, i, highestLine, linesAfterForcedBreaks, lineLengthSoFar);
                    firstWordOnLine = i;
                    wordIndex++;
                    linesAfterForcedBreaks += 1;
                    lineLengthSoFar = word.totalWidth;
                }
            } else {
                lineLengthSoFar = lineWidthWithWord;
            }

            if (i == words.Count - 1) {
                // Always add a final newline so that the last textline gets rendered by the code after this loop.
                shouldForceLineBreak = Mathf.Max(shouldForceLineBreak, 1);
            }

            if (shouldForceLineBreak > 0) {
                maxLineLengthSoFar = Mathf.Max(maxLineLengthSoFar, lineLengthSoFar);
                PlaceWordsInLine(glyphs, words, firstWordOnLine, i + 1, highestLine, linesAfterForcedBreaks, lineLengthSoFar);
                firstWordOnLine = i + 1;
                // Adds the whole break count. For example, "a\n\nb" gives a word with two breaks,
                // so b lands on line index 2 and leaves an empty line between them.
                wordIndex += shouldForceLineBreak;
                linesAfterForcedBreaks += shouldForceLineBreak;
                lineLengthSoFar = 0;
            }
            
        }

        lines = linesAfterForcedBreaks;
        // For example, 3 lines of 10 texels with a spacing of 2 give 30 + 4 = 34, returned as y =
        // -34.
        var totalHeight = linesAfterForcedBreaks * highestLine + Mathf.Max(linesAfterForcedBreaks - 1, 0) * verticalSpacingOffset;

        return new Vector3(maxLineLengthSoFar, -totalHeight, thickness);
    }

    /// <summary>
    /// Takes the size in world units from the newest layout, newFontTexelBounds, rather than from
    /// the glyphs currently shown. The size is zero when the font reports a size of 0.
    /// </summary>
    public Vector3 localBoundsSize {
        get {
            var localScale = Vector3.zero;

            if (PCFFont.Instance.size > 0) {
                localScale = newFontTexelBounds * unitsPerFontTexel;
                localScale.x = Utils.Abs(localScale.x);
                localScale.y = Utils.Abs(localScale.y);
                localScale.z = Utils.Abs(localScale.z);
            }

            return localScale;
        }
    }

    /// <summary>
    /// Gives the centre of the bounds box relative to the origin. With alignment 0.5 the result is
    /// 0 on that axis. With alignment.x 0 it is half the width, because the text then extends to
    /// the right. With alignment.y 0 it is minus half the height, because the text then hangs
    /// downward.
    /// </summary>
    public Vector3 localCenterPosition {
        get {
            var localScale = localBoundsSize;
            localScale.y *= -1;
            var adjust = Vector3.one - alignment;
            return Vector3.Scale(localScale, adjust) + Vector3.Scale(localScale, new Vector3(-0.5f, -0.5f, -0.5f));
        }
    }

    public Vector3 centerPosition {
        get {
            return transform.TransformPoint(localCenterPosition);
        }
    }

    /// <summary>
    /// The line height defaults to 10 texels. It becomes 15 for the whole set if any glyph has an
    /// advance width of 16 or more, which is the same threshold at which UpdateText scales glyphs
    /// by 0.8.
    /// </summary>
    private float HighestLine(List<GlyphToRender> glyphs) {
        var font = PCFFont.Instance;

        // Assume default that the highest character will be of a regular-height character
        // like those in the X-height range ("DQ Q fghg9ijpqy 639.,:")

        float highestGlyph = 10;

        for (int i = 0; i < glyphs.Count; i++) {
            int width = font.GetDWidthForGlyph(glyphs[i].codepoint);
            if (width >= (10 + 6)) {
                highestGlyph = 15;
                break;
            }
        }

        return highestGlyph;
    }

    /// <summary>
    /// After refreshing the layout, draws the shown glyphs every frame without keeping any renderer
    /// objects. Any change to colour, size or animation therefore takes effect on the next frame.
    /// </summary>
    private void LateUpdate() {
        UpdateText();

        if (faceCamera) {
            transform.rotation = Quaternion.LookRotation(transform.position - Camera.main.transform.position, Camera.main.transform.up);
        }

        if (renderingGlyphs.Count > 0) {
            if (colorProperties == null) {
                colorProperties = new MaterialPropertyBlock();
            }

            Color outline = outlineColor;
            // Only the RGB channels are checked, so a pure black outline with any alpha is
            // replaced by the global default outline colour.
            if (changeBlackToDefaultOutlineColour && outline.r == 0 && outline.g == 0 && outline.b == 0) {
                outline = GlobalReferences.Instance.defaultTextOutline;
            }
            colorProperties.SetColor("_Color", color);
            colorProperties.SetColor("_OutlineColor", outline);

            float _maxWidth = realMaxWidth;
            float _maxHeight = realMaxHeight;

            var fontScale = 1.0f;
            // For example, a 120-texel-wide text with a 100-texel limit is drawn at 100 / 120 ≈
            // 0.83 scale. Wrapping normally keeps text within the limit; this case covers single
            // long words and single-line text.
            if (currentFontTexelBounds.x > 0 && currentFontTexelBounds.x > _maxWidth) {
                fontScale = _maxWidth / currentFontTexelBounds.x;
            };
            // The smaller of the width scale and the height scale wins, so the text fits both
            // limits.
            if (scaleToFitWithinHeight && -currentFontTexelBounds.y > 0 && -currentFontTexelBounds.y > _maxHeight) {
                fontScale = Mathf.Min(fontScale, _maxHeight / -currentFontTexelBounds.y);
            };
            var texelsToUnits = unitsPerFontTexel * fontScale;

            var pcfFont = PCFFont.Instance;

            // So that the size of the first row of characters doesn't affect alignment
            float highestGlyph = HighestLine(renderingGlyphs);

            // For example, three 10-texel lines give bounds.y = -30, and adding highestGlyph gives
            // -20. With alignment.y 0.5 this shifts the text up by 10 texels. The next line then
            // subtracts (1 - 0.5 - 0.1875) × 10 = 3.125 texels.
            Vector3 boundsOffset = currentFontTexelBounds;
            boundsOffset.x = 0;
            boundsOffset.y += highestGlyph;

            var alignmentOffset = Vector3.Scale(boundsOffset, alignment) * texelsToUnits * -1;
            alignmentOffset.y -= texelsToUnits * (1 - alignment.y - 0.1875f /* 0.1875f is an estimate of the jank of h */) * highestGlyph;
            // The matrix maps texels to world units, with thickness applied only to depth, so each
            // glyph matrix below works in texel space.
            var matrix = transform.localToWorldMatrix * Matrix4x4.TRS(alignmentOffset, Quaternion.identity, new Vector3(1, 1, thickness) * texelsToUnits);

            var material = GlobalReferences.GetDefaultFontMaterialForLayer(gameObject.layer);

            // Below full alpha, the material is swapped for a cutout version that dithers pixels
            // away. For example, an alpha of 0.25 gives a mask scalar of 0.75.
            if (material != null && alpha < 1) {
                material = GlobalReferences.Instance.GetCuttoutVersionOfMaterial(material);
                colorProperties.SetTexture("_DitherTex", GlobalReferences.Instance.ditherTexture);
                colorProperties.SetTexture("_CuttoutMask", GlobalReferences.Instance.blankTexture);
                colorProperties.SetFloat("_CuttoutMaskScalar", Mathf.InverseLerp(1, 0, alpha));
            }

            bool animateOut = Utils.GetAnimationCurveLength(yPosAnimateOut) > 0;
            float animateInLength = Mathf.Max(Utils.GetAnimationCurveLength(yPosAnimateIn), Mathf.Max(Utils.GetAnimationCurveLength(xScaleAnimateIn), Utils.GetAnimationCurveLength(yScaleAnimateIn)));
            // The total length uses the animate-out position curve in place of the animate-in one
            // when an out curve exists. Both scale curves are always included.
            float animationLength = Mathf.Max(animateOut ? Utils.GetAnimationCurveLength(yPosAnimateOut) : Utils.GetAnimationCurveLength(yPosAnimateIn), Mathf.Max(Utils.GetAnimationCurveLength(xScaleAnimateIn), Utils.GetAnimationCurveLength(yScaleAnimateIn)));
            bool isReversed = animateInTimePerLetter < 0;
            // Starts true only while an animate-out runs and a target object is set. Any glyph
            // still animating out clears it, so the target is disabled only once every glyph has
            // finished.
            bool shouldDisableWhenFullyAnimatedOut = animateOutStartingAtUnscaledTime > 0 && disableGameObjectWhenFullyAnimatedOut != null;

            using (ProfilerBlock.Start("Drawing Glyphs")) {
                for (int i = 0; i < renderingGlyphs.Count; i++) {
                    var glyph = renderingGlyphs[i];

                    var glyphMesh = pcfFont.ReferenceMesh(glyph.codepoint);

                    float letterIndex = i;

                    if (isReversed) {
                        letterIndex = renderingGlyphs.Count - 1 - i;
                    }

                    if (glyphMesh != null) {
                        var animationOffset = Vector3.zero;
                        var scale = Vector3.one;
                        if (animationLength > 0) {
                            var animateOutProgress = 0.0f;

                            // For example, a start of 5.0 with a 0.05 delay gives letter 4 a start
                            // of 5.2. At time 5.3 its progress is 0.1, clamped to the range 0 to
                            // animateInLength.
                            var animateInProgress = Mathf.Clamp(Game.unscaledTime - (animateInStartingAtUnscaledTime + Mathf.Abs(animateInTimePerLetter) * letterIndex), 0, animateInLength);
                            if (animateOutStartingAtUnscaledTime > 0) {
                                animateOutProgress = Mathf.Clamp(Game.unscaledTime - (animateOutStartingAtUnscaledTime + Mathf.Abs(animateInTimePerLetter) * letterIndex), 0, animationLength);

                                if (animateOutProgress < animationLength) {
                                    shouldDisableWhenFullyAnimatedOut = false;
                                }
                            }

                            if (Utils.GetAnimationCurveLength(yPosAnimateIn) > 0) {
                                animationOffset.y += yPosAnimateIn.Evaluate(animateInProgress);
                                if (!animateOut) {
                                    // Without an out curve, the in curve is also read backward
                                    // from the end of the animation. While no animate-out runs,
                                    // the out progress is 0, so this adds the curve's value at
                                    // animationLength.
                                    animationOffset.y += yPosAnimateIn.Evaluate(animationLength - animateOutProgress);
                                }
                            }
                            if (animateOut) {
                                animationOffset.y += yPosAnimateOut.Evaluate(animateOutProgress);
                            }

                            // Curve values are defined for a 10-texel line, so a 15-texel line
                            // moves 1.5 times as far.
                            animationOffset.y *= highestGlyph / 10;

                            if (Utils.GetAnimationCurveLength(xScaleAnimateIn) > 0)
                                scale.x *= xScaleAnimateIn.Evaluate(animateInProgress) * xScaleAnimateIn.Evaluate(animationLength - animateOutProgress);
                            if (Utils.GetAnimationCurveLength(yScaleAnimateIn) > 0)
                                scale.y *= yScaleAnimateIn.Evaluate(animateInProgress) * yScaleAnimateIn.Evaluate(animationLength - animateOutProgress);
                        }

                        // Shifts the glyph by (1 - scale) times half its mesh centre, which keeps
                        // a shrinking glyph near its middle. For example, a scale of 0.5 with a
                        // centre x of 3 shifts it by 0.75 texels.
                        var glyphLocalToWorldMatrix = matrix * Matrix4x4.TRS(
                            glyph.position + Vector3.Scale(Vector3.one - scale, glyphMesh.bounds.center * 0.5f) + animationOffset,
                            Quaternion.identity,
                            scale * glyph.scale
                        );

                        SceneRender.DrawMesh(glyphMesh, glyphLocalToWorldMatrix, material, gameObject.layer, null, 0, colorProperties, castShadows, recieveShadows);

                        // Glyphs on the 3D UI layer cast their shadows through a second,
                        // shadow-only draw on the UI layer.
                        if (castShadows && gameObject.layer == (int)Layers.UI_World3D) {
                            SceneRender.DrawMesh(glyphMesh, glyphLocalToWorldMatrix, material, (int)Layers.UI, null, 0, colorProperties, UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly, false);
                        }
                    }
                }
            }

            if (shouldDisableWhenFullyAnimatedOut) {
                disableGameObjectWhenFullyAnimatedOut.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clears both glyph lists and sets renderingText to null. Nothing is drawn until the next
    /// build swaps in, and that build is forced because renderingText no longer matches.
    /// </summary>
    protected void ReleaseMeshes() {
        newGlyphsToRender.Clear();
        renderingGlyphs.Clear();
        renderingText = null;
    }

    /// <summary>
    /// Starts the letters' animation at the current time and sets the out start to -1, which stops
    /// any running animate-out.
    /// </summary>
    private void OnEnable() {
        if (animateInOnEnable) {
            animateInStartingAtUnscaledTime = Game.unscaledTime;
            animateOutStartingAtUnscaledTime = -1;
        }
    }

    private void OnDisable() {
        ReleaseMeshes();
    }

    private void OnDestroy() {
        ReleaseMeshes();
    }

    /// <summary>
    /// A timeOffset above zero delays the start. The out animation runs only while this start time
    /// is above 0.
    /// </summary>
    public void AnimateOut(float timeOffset) {
        animateOutStartingAtUnscaledTime = (Game.unscaledTime + timeOffset);
    }

    /// <summary>
    /// Swaps in the newly built glyphs only when the font returns a mesh for each of them.
    /// Otherwise the old text stays visible, and the check repeats on every UpdateText call.
    /// </summary>
    public void SwapOutGlyphsToRenderIfAllLoaded() {
        if (newGlyphsToRender.Count > 0) {
            bool allGlyphsLoaded = true;
            for (int i = 0; i < newGlyphsToRender.Count; i++) {
                GlyphToRender g = newGlyphsToRender[i];
                Mesh mesh = PCFFont.Instance.ReferenceMesh(g.codepoint);
                if (mesh == null) {
                    allGlyphsLoaded = false;
                }
            }

            if (allGlyphsLoaded) {
                renderingGlyphs.Clear();
                // The old rendering list was cleared first, so after the exchange it serves as the
                // empty build list.
                var swap = newGlyphsToRender;
                newGlyphsToRender = renderingGlyphs;
                renderingGlyphs = swap;
                // The bounds and the UI layout rebuild follow the swap, so the layout always
                // describes the glyphs that are actually drawn.
                currentFontTexelBounds = newFontTexelBounds;
                LayoutRebuilder.MarkLayoutForRebuild(this.GetComponent<RectTransform>());
            }
        }
    }

    /// <summary>
    /// Only '\n' and ' ' split words. Tabs and '\r' count as part of a word, although their Control
    /// category keeps them from getting a glyph.
    /// </summary>
    protected bool IsWhitespace(char character) {
        return character == '\n' || character == ' ';
    }

    public virtual void UpdateText() {
        // On the first call maxWidthInUse is -1, so the limits are recorded. Afterwards, a change
        // in the width or height limit beyond the tolerance releases the meshes, which forces a
        // rebuild with the new wrap width.
        if (maxWidthInUse < 0 || !Utils.IsAbout(realMaxWidth, maxWidthInUse, 0.1f) || !Utils.IsAbout(realMaxHeight, maxHeightInUse, 0.1f)) {
            ReleaseMeshes();
            maxWidthInUse = realMaxWidth;
            maxHeightInUse = realMaxHeight;
        }

        SwapOutGlyphsToRenderIfAllLoaded();

        var pcfFont = PCFFont.Instance;
        if (pcfFont == null) return;

        string t = null;
        if (this.transform.lossyScale != Vector3.zero)
            t = text;

        // A translation key with a non-empty Key takes priority. Otherwise the raw text is used
        // and translationKey is set to null.
        if (translationKey != null && !String.IsNullOrEmpty(translationKey.Key)) {
            t = translationKey.Translation;
        } else {
            t = text;
            translationKey = null;
        }

        // Rebuilds when the source text or either inserted value differs from the values stored by
        // the last build.
        if (t != renderingText || renderingInstertedNumber != numberToInsert || renderingInsertedString != stringToInsert) {
            if (String.IsNullOrEmpty(t)) {
                ReleaseMeshes();
                return;
            }

            var maxCodePoint = 0;
            for (var i = 0; i < t.Length; i++) maxCodePoint = Mathf.Max(maxCodePoint, t[i]);
            // Waits, retrying every frame, until the font reports the highest code point in the
            // text as processed.
            if (!pcfFont.HasProcessedGlyph(maxCodePoint)) return;
            // While a finished layout still waits for its meshes, no new one is built.
            // renderingText and the inserted values are only set after this point, so the change
            // is detected again next frame.
            if (newGlyphsToRender.Count > 0) return;

            renderingText = t;
            renderingInstertedNumber = numberToInsert;
            renderingInsertedString = stringToInsert;

            // A non-empty stringToInsert takes priority over numberToInsert. If formatting throws,
            // for example on unbalanced braces, t keeps the text with its braces unchanged.
            try {
                if (Utils.IsNotNullOrEmpty(stringToInsert)) {
                    t = String.Format(t, stringToInsert);
                } else {
                    t = String.Format(t, numberToInsert);
                }
            } catch (Exception e) {
            }

            layoutWords.Clear();
            var word = new Word(0);
            scalePropertyStack.Clear();
            for (var index = 0; index < t.Length; index++) {
                // When flip is set, the characters are read from the end, so the words and glyphs
                // are built in reverse order.
                var ch = t[flip ? (t.Length - 1 - index) : index];
                var whitespace = this.IsWhitespace(ch);
                var glyphWidth = pcfFont.GetDWidthForGlyph(ch);

                // "<scale=1.5>" pushes 1.5 and "<scale=>" pushes 1. The index is left on '>', so
                // the loop increment steps past it. float.Parse reads a dot as the decimal point
                // whatever the culture, and throws on text that is not a number.
                if (Utils.StartsWithFromIndex(t, index, "<scale=")) {
                    index += "<scale=".Length;
                    var numStart = index;
                    for (; index < t.Length && t[index] != '>'; index++) { 
                        /* do nothing */
                    }
                    if (numStart == index) {
                        scalePropertyStack.Add(1);
                    } else {
                        scalePropertyStack.Add(float.Parse(t.Substring(numStart, (index - numStart)), CultureInfo.InvariantCulture));
                    }
                    continue;
                }
                if (Utils.StartsWithFromIndex(t, index, "</scale>")) {
                    if (scalePropertyStack.Count > 0) {
                        scalePropertyStack.RemoveAt(scalePropertyStack.Count - 1);
                    }
                    index += "</scale>".Length - 1;
                    continue;
                }

                var effectiveFontScale = 1.0f;
                if (scalePropertyStack.Count > 0) {
                    effectiveFontScale *= scalePropertyStack[scalePropertyStack.Count - 1];
                }
                
                // The first visible character after a closed word commits that word and opens a
                // new one at the current glyph count.
                if (!whitespace) {
                    if (word.onePastLastGlyph >= 0) {
                        layoutWords.Add(word);
                        word = new Word(newGlyphsToRender.Count);
                    }
                    var unicodeCategory = Char.GetUnicodeCategory(ch);
                    // Control and format characters still count as word characters, but they get
                    // no glyph and no width.
                    if (unicodeCategory != UnicodeCategory.Control && unicodeCategory != UnicodeCategory.Format) {
                        var glyph = new GlyphToRender();
                        glyph.scale = effectiveFontScale; 
                        // A glyph with an advance width of 16 or more is drawn at 0.8 scale, and
                        // its advance in the word shrinks by the same factor.
                        if (glyphWidth >= (10 + 6)) glyph.scale *= 0.8f;
                        glyph.codepoint = ch;
                        // Each glyph starts where the word's running width ended. For example, two
                        // 6-texel glyphs at scale 1 sit at x = 0 and x = 6, giving a word width of
                        // 12.
                        glyph.positionRelativeToWord = Vector3.right * word.totalWidth;
                        newGlyphsToRender.Add(glyph);
                        word.maxScale = Mathf.Max(word.maxScale, effectiveFontScale);
                        word.totalWidth += glyphWidth * glyph.scale;
                    }
                }
                
                // The first whitespace character closes the word at the current glyph count. Later
                // whitespace only adds spacing or line breaks.
                if (whitespace && word.onePastLastGlyph < 0) {
                    word.onePastLastGlyph = newGlyphsToRender.Count;
                }

                if (ch == '\n') {
                    word.forceLineBreaks += 1;
                }

                // Spaces count toward the space width only until a '\n' appears in the same
                // whitespace run, so spaces after a newline add nothing.
                if (ch == ' ' && word.forceLineBreaks == 0) {
                    word.spaceWidth += 4 * effectiveFontScale;
                }
            }
            
            if (newGlyphsToRender.Count == 0) renderingGlyphs.Clear();

            // Closes the last word, open or not, at the end of the glyph list so that it covers
            // its glyphs.
            word.onePastLastGlyph = newGlyphsToRender.Count;
            layoutWords.Add(word);
            var maxPossibleLineLength = realMaxWidth;
            newFontTexelBounds = LayoutGlyphs(newGlyphsToRender, layoutWords, maxPossibleLineLength);
            newFontTexelBounds.z = this.thickness;
            // The collider uses the newest bounds right away, even while the glyphs are still
            // waiting to be swapped in.
            if (colliderBounds != null) {
                colliderBounds.size = localBoundsSize;
                colliderBounds.center = localCenterPosition;
            }
            // Tries the swap in the same call, so glyphs whose meshes are already available appear
            // without waiting a frame.
            SwapOutGlyphsToRenderIfAllLoaded();
        }
    }
}
