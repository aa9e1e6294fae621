/*
 * Builds a randomised copy of the shared character texture. The base texture is copied into a new
 * render texture, then each named portion draws one randomly chosen block of its source texture
 * over its own destination rectangle, tinted by random per-channel factors. Portions are found, or
 * added, by name. The asset itself is loaded from Resources on first access and kept as a
 * singleton.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class CharacterColouring : ScriptableObject
{
    #region Classes
    [System.Serializable]
    public class TexturePortion
    {
        #region Properties
        public string name;
        public Vector2 uv;
        public Vector2 portionSize;
        public float sourceY;
        public Texture sourceTexture;
        public int options;
        #endregion

        #region Functions
        /// <summary>
        /// Picks one of the equal-width blocks in a row that sits sourceY pixels from the top, then
        /// returns it in normalised UV space with y flipped to count from the bottom. E.g. on a
        /// 128x64 texture with size 32x16, sourceY 0 and pick 2, the pixels are x 64..96 and y
        /// 48..64, giving UV x 0.5..0.75 and y 0.75..1.
        /// </summary>
        public Rect GetPortionToGrabFrom(System.Random rand)
        {
            //Generate a random number within the number of options. this will then 
            //be used to determine which x block to use
            int portion = rand.Next(options);

            Rect res = Rect.MinMaxRect(
                portion * portionSize.x,
                sourceTexture.height - (sourceY + portionSize.y),
                (portion + 1) * portionSize.x,
                sourceTexture.height - sourceY);

            Vector2 pixel = new Vector2(
                1.0f / sourceTexture.width,
                1.0f / sourceTexture.height);

            res.min = Vector2.Scale(res.min, pixel);
            res.max = Vector2.Scale(res.max, pixel);

            return res;
        }
        #endregion
    }
    #endregion

    #region Singleton
    private static CharacterColouring __instance;
    public static CharacterColouring Instance
    {
        get
        {
            if( __instance == null)
            {
                // Loaded only while the cached reference is null, so later calls reuse the same
                // asset.
                __instance = (CharacterColouring)Resources.Load("Characters/Colours/CharacterColouring");
            }
            
            return __instance;
        }
    }

    #endregion

    #region Properties
    public List<TexturePortion> portions;

    public float greyscaleVariation = .85f;
    public float redVariation = .93f;
    public float greenVariation = .93f;
    public float blueVariation = .93f;
    #endregion

    #region Functions
    /// <summary>
    /// Linear search by name. An unknown name adds a blank portion to the list; it has no source
    /// texture, so drawing skips it.
    /// </summary>
    public TexturePortion GetPortionWithName( string name )
    {
        foreach( TexturePortion portion in portions)
        {
            if( portion.name == name)
            {
                return portion;
            }
        }

        TexturePortion newPortion = new TexturePortion();
        newPortion.name = name;

        portions.Add(newPortion);

        return newPortion;
    }

    public RenderTexture MakeTextureForRandomNumber(System.Random rand, string costumeTextureName)
    {
        Texture original = GlobalReferences.Instance.characterMaterial.mainTexture;

        // Same size as the base texture, with no depth buffer and point filtering, so drawn
        // portions land on whole texels.
        RenderTexture outTex = new RenderTexture(original.width, original.height, 0, RenderTextureFormat.ARGB32);
        outTex.wrapMode = TextureWrapMode.Repeat;
        outTex.filterMode = FilterMode.Point;
        outTex.anisoLevel = 0;
        outTex.Create();

        // Taken before the Blit, which makes outTex the active target.
        RenderTexture original_render_target = RenderTexture.active;
        Graphics.Blit(original, outTex);

        GL.PushMatrix();
        // Bottom is the texture height and top is zero, so y grows downward and dest rectangles
        // place uv as a top-left pixel offset.
        GL.LoadPixelMatrix(0f, original.width, original.height, 0f);

        Graphics.SetRenderTarget(outTex);
        
        foreach (TexturePortion portion in portions )
        {

            Texture sourceTexture = portion.sourceTexture;

            if ( sourceTexture == null )
            {
                continue;
            }

            int uvx = Mathf.RoundToInt(portion.uv.x);
            int uvy = Mathf.RoundToInt(portion.uv.y);

            Rect dest = Rect.MinMaxRect(
                uvx,
                uvy,
                uvx + portion.portionSize.x,
                uvy + portion.portionSize.y);

            Rect source = portion.GetPortionToGrabFrom(rand);

            Color modifyCol = Color.white;
            // DrawTexture treats a 0.5 tint as neutral, so halving the grey scalar keeps colours
            // at or below the source's brightness when the scalars stay within 1.
            float greyscale = Utils.NextScalar(rand, greyscaleVariation) * 0.5f;

            modifyCol.r *= Utils.NextScalar(rand, redVariation) * greyscale;
            modifyCol.g *= Utils.NextScalar(rand, greenVariation) * greyscale;
            modifyCol.b *= Utils.NextScalar(rand, blueVariation) * greyscale;

            Graphics.DrawTexture(dest,
                sourceTexture,
                source,
                0, 0, 0, 0,
                modifyCol);
        }

        GL.PopMatrix();

        // Puts back whichever target was active before the copy, so later rendering does not keep
        // drawing into outTex.
        RenderTexture.active = original_render_target;

        return outTex;
    }
	#endregion

	#region Unity Methods
    void Start()
    {

    }

	void Update () 
    {
		
	}
	#endregion
}
