using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
#if !UNITY_WEBPLAYER
using UnityEngine.Analytics;
#endif

[System.Serializable]
public class CharacterRarityCollection
{
    public int rarity;
    public List<CharacterProperties> list = new List<CharacterProperties>();
}

public class GlobalReferences : ScriptableObject, ISerializationCallbackReceiver
{
    [Header("Prefabs")]
    public OnesieUpsell onesieUpsellPrefab;
    public GameObject costumeUpsellPrefab;
    public GameObject missionStandPrefab;
    public OnesieUpsell halloweenUpsellPrefab;
    public OnesieUpsell holidayUpsellPrefab;

    [Header("UI")]
    public float tabletFovScale;
    public float tabletUIScale;
    public float tvFovScale;
    public float tvUIScale;
    public Color FootStepEffectColour = Color.red;
    public Material subtractColourMaterial;
    public Material footEffectMaterial;

    [Header("SFX")]
    public AudioClip buttonDownSound;
    public AudioClip buttonUpSound;
    public AudioClip buttonPressedSound;
    public AudioClip tntBuzz;
    public AudioClip rewindSound;
    public AudioClip reviveCountDownSound;
    public AudioClip uiCameraWooshLeft;
    public AudioClip uiCameraWooshRight;

    [Header("Ground")]
    public RandomSoundCollection presentCollectSounds;
    public RandomSoundCollection presentDepositSounds;
    public GameObject presentCollectParticle;
    public RandomSoundCollection lavaSinkSounds;
    public RandomSoundCollection webStuckSounds;
    public RandomSoundCollection webUnstuckSounds;
    public GameObject lavaBurnedPlayerPfx;

    [Header("UI")]
    public Sprite UIStateReleased;
    public Sprite UIStatePressed;
    public Sprite UIStateDisabled;
    public Sprite DefaultLocalPlayerIcon;
    public Sprite DefaultOpponentPlayerIcon;
    public Color flashingButtonBorderColor = Color.yellow;
    public Color localPlayerTextColor = Color.blue;
    public Color opponentPlayerTextColor = Color.red;
    public Mesh UIButtonLeft;
    public Mesh UIButtonMiddle;
    public Mesh UIButtonRight;

    public Mesh UIButtonBorderLeft;
    public Mesh UIButtonBorderMiddle;
    public Mesh UIButtonBorderRight;
    public Mesh UIButtonPlayIcon;
    public Mesh UIButtonShopIcon;
    public Mesh UIButtonAchievementIcon;
    public Mesh UIButtonLockedIcon;
    public Mesh UIButtonSettingsIcon;
    public Mesh UIButtonTVOSPlay;
    public Mesh UIButtonTVOSMenu;
    public Mesh UIButtonTickIcon;

    public Mesh UIButtonPickMalesIcon;
    public Mesh UIButtonPickFemalesIcon;

    [Header("Coins")]
    public Mesh CoinMesh;
    public Material CoinMaterial;
    public Material CoinFlybackMaterial;
    public Material tvOSPlayButtonMaterial;

    public Mesh CoinBagMesh;
    public Mesh CoffeeMesh;
    public GameObject CoffeeCollectParticle;
    public GameObject ExplosionParticle;
    public Mesh[] SnowMesh;
    public Mesh PresentMesh;
    public Color[] PresentShadowColors;
    public Mesh[] PavementMesh;
    public Mesh CubeMesh;
    public Mesh FootStepEffectMesh;
    public GameObject stretchFootFeedback;
    public GameObject crackStepRingEffect;

    [Header("Materials")]
    public Dictionary<int, Material> materialColors = new Dictionary<int, Material>();
    public Dictionary<int, Texture> textureColors = new Dictionary<int, Texture>();
    public Material defaultMaterial;
    public Material defaultWorldMaterial;
    public Material defaultWorldMaterialVertexColoured;
    public Shader centerCutoutShader;
    public Material levelMaterial;
    public Material levelMaterial_WindowReflection;
    public Material characterMaterial;
    public Material lockedCharacterMaterial;
    public Material purchaseFlashCharacterMaterial;
	public Material flybackCharacterMaterial;
    public Material headTilingIconMaterial;
    public Material bodyTilingIconMaterial;
    public Material legsTilingIconMaterial;
    public Material webMaterial;
    public Mesh headIconMesh;
    public Mesh bodyIconMesh;
    public Mesh legsIconMesh;
    public Material skyboxMaterial;
    public Material cuttoutCircleMaskMaterial;
    public Texture cuttoutCircleMask;

    [Header("Effects")]
    public AnimationCurve timedPaverShakeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    public AnimationCurve webStickWobble = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    [Header("Characters")]
    public BiPed defaultBiPedPrefab;
    public Character maleCharacter;
    public Character femaleCharacter;

    [Header("Physics")]
    public PhysicMaterial carPhysicsMaterial;

    //Colours------------------------
    [Header("Colours")]
    public Color defaultButtonColour;
    public Color defaultButtonBorderColour;
    public Color disabledButtonColour;
    public Color disabledButtonBorderColour;
    public Color coinCounterTextInsideColor;
    public Color coinCounterTextOutsideColor;
    public Color defaultTextOutline;

    [Header("Audio Mixers")]
    public AudioMixer masterMixer;
    public AudioMixerGroup sfxMixerGroup;
    public AudioMixerGroup musicMixer;

    [Header("Character Definitions")]
    /// <summary>
    /// The list of all characters in the game. The index of a character in this list is used by other game scripts - you should not change
    /// the order of any existing characters, or remove them, without finding every instance of character indexes in game scripts, and also save
    /// data (players may already own a character at a given index!). You may add new characters at the end of the list if you want!
    /// Any change to the value of a character's Rarity field will require a new game build, and will not recover already-purchased characters.
    /// </summary>
    public CharacterProperties[] characters;
    public int firstCharacterWithUnfinalizedIAP;

    [Header("Default Textures")]
    public Texture blankTexture;
    public Texture ditherTexture;

    [Header("Randomization")]
    public string[] maleCostumes;
    public string[] femaleCostumes;
    public string[] femaleNamePrefixes;
    public string[] maleNamePrefixes;
    public string[] nameSuffixes;

    [Header("Timed Paver")]
    public float timedPaverTimeToCollapse;
    public float timedPaverShakeAmount;
    public float timedPaverFallSpeed;
    public float timedPaverTimeToOffsetSound;
    public TimedPaverHelper[] timedPavementObject;

    [Header("Monster Death")]
    public Vector3 deathForce;
    public float playerFactor;
    public float monsterFactor;
    public GameObject monsterDeathPrefab;

    static bool hasSetupMixerChain = false;

    private static GlobalReferences __instance = null;
    public static GlobalReferences Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = Resources.Load("GlobalReferences") as GlobalReferences;
            }
            return __instance;
        }
    }

    public static Material GetDefaultMaterialForLayer(int layer)
    {
        if (layer == (int)Layers.World || layer == (int)Layers.Ground || layer == (int)Layers.UI_World3D)
        {
            return GlobalReferences.Instance.defaultWorldMaterial;
        }
        return GlobalReferences.Instance.defaultMaterial;
    }

    public static Material GetDefaultFontMaterialForLayer(int layer)
    {
        if (layer == (int)Layers.World || layer == (int)Layers.Ground || layer == (int)Layers.UI_World3D)
        {
            return PCFFont.Instance.sharedMaterial_Flyback;
        }
        return PCFFont.Instance.sharedMaterial;
    }

    public Material GetMaterialForColor(Color color)
    {
        Color32 color32 = color;
        Material mat = null;
        int colorVal = UnityEngine.Mathf.RoundToInt(color32.r) |
                      UnityEngine.Mathf.RoundToInt(color32.g) << 8 |
                      UnityEngine.Mathf.RoundToInt(color32.b) << 16 |
                      UnityEngine.Mathf.RoundToInt(color32.a) << 24;
        if (!materialColors.TryGetValue(colorVal, out mat))
        {
            mat = new Material(defaultWorldMaterialVertexColoured);
            mat.name = "DefaultColor_" + colorVal;
            mat.color = color;
            materialColors.Add(colorVal, mat);
        }
        return mat;
    }

    public Texture GetTextureForColor(Color color)
    {
        Color32 color32 = color;
        Texture texture = null;
        int colorVal = UnityEngine.Mathf.RoundToInt(color32.r) |
                      UnityEngine.Mathf.RoundToInt(color32.g) << 8 |
                      UnityEngine.Mathf.RoundToInt(color32.b) << 16 |
                      UnityEngine.Mathf.RoundToInt(color32.a) << 24;
        if (!textureColors.TryGetValue(colorVal, out texture))
        {
            Texture2D texture2D = new Texture2D(8, 8, TextureFormat.ARGB32, false);
            for (int y = 0; y < texture2D.height; y++)
            {
                for (int x = 0; x < texture2D.width; x++)
                {
                    texture2D.SetPixel(x, y, color32);
                }
            }
            texture2D.Apply();
            texture = texture2D;
            textureColors.Add(colorVal, texture);
        }
        return texture;
    }

    public string GetFirstName(byte firstNameIndex)
    {
        bool female = firstNameIndex % 2 != 0;
        return female ? femaleNamePrefixes[firstNameIndex / 2] : maleNamePrefixes[firstNameIndex / 2];
    }

    public string GetLastName(byte lastNameIndex)
    {
        return nameSuffixes[lastNameIndex];
    }

    float originalMusicVol = 0;

    public void UpdateMixerVolumes(bool forceNoSounds, bool forceNoMusic)
    {
        float musicVol = 0;
        masterMixer.GetFloat("MusicVol", out musicVol);
        if (musicVol > -80)
        {
            originalMusicVol = musicVol;
        }

        bool music = !forceNoMusic && !forceNoSounds && Inventory.Instance.MusicVolume.Bool && DebugOptions.AllowMusic;
        masterMixer.SetFloat("MusicVol", music ? originalMusicVol : -80);
        masterMixer.SetFloat("SFXVol", !forceNoSounds && Inventory.Instance.SFXVolume.Bool && !Game.Instance.IsPaused ? 0 : -80);
    }

    public Material GetTilingMaterialForSliceType(int type)
    {
        switch (type)
        {
            case 0:
                return legsTilingIconMaterial;
            case 1:
                return bodyTilingIconMaterial;
            case 2:
                return headTilingIconMaterial;
            default:
                return null;
        }
    }

    public Mesh GetIconMeshForSliceType(int type)
    {
        switch (type)
        {
            case 0:
                return legsIconMesh;
            case 1:
                return bodyIconMesh;
            case 2:
                return headIconMesh;
            default:
                return null;
        }
    }

    private List<CharacterRarityCollection> characterRarityCollections = new List<CharacterRarityCollection>();

    class CuttoutMaterial
    {
        public Material newMaterial;
        public Material originalMaterial;
    }

    List<CuttoutMaterial> cuttoutMaterials = new List<CuttoutMaterial>();

    public Material GetCuttoutVersionOfMaterial(Material material)
    {
        if (material == null)
        {
            return null;
        }

        for (int i = 0; i < cuttoutMaterials.Count; ++i)
        {
            if (cuttoutMaterials[i].originalMaterial == material)
            {
                return cuttoutMaterials[i].newMaterial;
            }
        }

        CuttoutMaterial newCuttout = new CuttoutMaterial();
        newCuttout.newMaterial = new Material(centerCutoutShader);
        newCuttout.originalMaterial = material;
        newCuttout.newMaterial.CopyPropertiesFromMaterial(material);
        newCuttout.newMaterial.SetTexture("_DitherTex", ditherTexture);

        cuttoutMaterials.Add(newCuttout);
        return newCuttout.newMaterial;
    }

    public void SetCuttoutTexture(Texture texture)
    {
        for (int i = 0; i < cuttoutMaterials.Count; ++i)
        {
            cuttoutMaterials[i].newMaterial.SetTexture("_CuttoutMask", texture);
        }
    }
    #region Data Serialization
    public void OnBeforeSerialize()
    {
    }

    public void RestoreCharactersRarities()
    {
        characterRarityCollections.Clear();
        for (int i = 0; i < characters.Length; i++)
        {
            CharacterProperties character = characters[i];
            if (character != null)
            {
                character.characterIndex = i;
                CharacterRarityCollection collection = GetCharacterRarityCollection(character.rarity);
                collection.list.Add(character);
            }
        }
    }

    public CharacterRarityCollection GetCharacterRarityCollection(int rarity)
    {
        foreach (CharacterRarityCollection collection in characterRarityCollections)
        {
            if (collection.rarity == rarity)
            {
                return collection;
            }
        }
        CharacterRarityCollection newCollection = new CharacterRarityCollection() { rarity = rarity };
        characterRarityCollections.Add(newCollection);
        return newCollection;
    }
    #endregion

    public void Awake()
    {
    }

    public void OnAfterDeserialize()
    {
        RestoreCharactersRarities();
    }
}
