using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the selected badge on a player character and swaps its materials for flyback, burn,
/// monster-hit and replay fade effects, restoring the originals otherwise.
/// </summary>
public class CharacterBadge : CharacterAttachement {
    #region VARIABLES
    private CharacterSlice parentSlice;
    private int loadedBadgeIndex;
    private GameObject badge;

    public CharacterBadgeProperty.BadgeInfo currentLoadedBadgeInfo { get; private set; }

    // returns if this is the players badge or not
    public bool isPlayerBadge {
        get {
            return parentSlice.biPed == BiPed.ActiveDeadInstance ||
                   parentSlice.biPed == BiPed.Instance;
        }
    }
    #endregion

    #region ACCESSORS
    // returns the current badge we should have
    public int currentBadgeIndex {
        get {
            // return the currently selected badge
            return Utils.Max(parentSlice.properties.characterProperties.selectedBadgeItem.Value, 0);
        }
    }
    #endregion

    private List<BadgeMaterialTracker> trackers = new List<BadgeMaterialTracker>();

    private delegate Material ChangeMaterialDelegate(Material mat);

    public override void SetParentSlice(CharacterSlice slice) {
        parentSlice = slice;
    }
    public void Update() {
        // Non-player slices, or slices without a biped, never keep a badge; resetting the index to
        // -1 makes the badge rebuild when the slice becomes a player again.
        if (parentSlice.characterType != CharacterType.PlayerCharacter || parentSlice.biPed == null) {
            if (badge != null) {
                trackers.Clear();
                Utils.DestroyObject(badge.gameObject, true);
                loadedBadgeIndex = -1;
            }
            return;
        }
        // Rebuilds only when the selection changes; for a RANDOM badge this keeps the same random
        // pick each frame instead of rerolling it.
        if (loadedBadgeIndex != currentBadgeIndex) {
            if (badge != null) {
                trackers.Clear();
                Utils.DestroyObject(badge.gameObject, true);
            }

            // The index is stored before CreateBadge, so an EMPTY badge or a null prefab is not
            // retried every frame.
            loadedBadgeIndex = currentBadgeIndex;
            CreateBadge();
        }
        // perform red test if applicable
        if (badge  != null) {
            // Cleared by any effect branch below; when no effect applies, the originals are put
            // back so a finished effect does not leave swapped materials behind.
            bool swapTrackedMaterials = true;

            // hide in the menu
            badge.gameObject.SetActive(Game.Instance.badgeSelectMenuAmount <= 0.0f);

            // ------------------------- ACTIVE DEAD INSTANCE
            if (parentSlice.biPed == BiPed.ActiveDeadInstance) {
                // Make flyback timing take priority over the following two because the following two rely on physics simulation to be considered dead/ deactivated
                if(Game.Instance.levelBackAmount > 0f && !Game.Instance.IsInLauncherSelect) {

                    // Use card-back shader, but apply same shader as buffer to the body so it is more believable
                    SwapMaterials(CharacterSlice.GetFlybackVersionOfMaterial);

                    // Flyback is checked first because burning and monster death depend on physics
                    // state that may not be settled during flyback.
                    swapTrackedMaterials = false;
                }
                // if we're dead from burning, flash red and fade off
                else if (BiPed.Instance.hasFallenOver && BiPed.Instance.timeSinceBurned < 1.5f) {
                    // use red version of all materials
                    SwapMaterials(CharacterSlice.GetRedVersionOfMaterial, x => x.SetColor("_Color", Color.Lerp(Color.red, Color.white, Mathf.InverseLerp(-0.25f, 1.5f, BiPed.Instance.timeSinceBurned))));

                    swapTrackedMaterials = false;
                }
                // if we're dead from monster, flash red for half a second
                else if (BiPed.Instance.hasFallenOver && BiPed.Instance.TimeSinceMonsterCollision < 0.5f) {
                    // use red version of all materials
                    SwapMaterials(CharacterSlice.GetRedVersionOfMaterial, x => x.SetColor("_Color", Color.Lerp(Color.red, Color.white, Mathf.InverseLerp(-0.08f, 0.5f, BiPed.Instance.TimeSinceMonsterCollision))));

                    swapTrackedMaterials = false;
                }
            }
            // ------------------------- BI PED INSTANCE
            // if we're BiPed, show fadeout shader if the player is fading out from a replay
            else if (parentSlice.biPed == BiPed.Instance && Game.Instance.playerFadeAmount > 0.0f) {
                // use fadeout versions of all materials
                SwapMaterials(CharacterSlice.GetFadeoutVersionOfMaterial, x => x.SetFloat("_CuttoutMaskScalar", Game.Instance.playerFadeAmount * 1.0f));

                swapTrackedMaterials = false;
            }
            // restore original materials if we do not use a transparent fade method
            if (swapTrackedMaterials) {
                // The renderers get back the material array captured at creation, so tints set on
                // the alternates never reach the originals.
                for (int i = 0; i < trackers.Count; ++i) {
                    trackers[i].mesh.materials = trackers[i].materials;
                }
            }
        }
    }

    public void OnDestroy() { 
        if (badge != null) {
            trackers.Clear();
            Utils.DestroyObject(badge.gameObject, true);
        }
    }

    /// <summary>
    /// Uses loadedBadgeIndex as a direct index into the badge list, so it must be a valid index
    /// there.
    /// </summary>
    private void CreateBadge() {
        /// get current badge out
        CharacterBadgeProperty.BadgeInfo info = CharacterBadgeProperty.Instance.badges[loadedBadgeIndex];
        if (info.badgeType == CharacterBadgeProperty.BadgeType.EMPTY) {
            return;
        }

        if (info.badgeType == CharacterBadgeProperty.BadgeType.RANDOM) {
            /// create an array of possible badges
            CharacterBadgeProperty.BadgeInfo[] randomBadges = System.Array.FindAll(CharacterBadgeProperty.Instance.badges, x => x.IsPurchased() && x.badgeType == CharacterBadgeProperty.BadgeType.NORMAL);
            // Range with ints excludes the max; if no NORMAL badge is owned, the random badge's own
            // prefab is worn.
            if (randomBadges.Length > 0) {
                info = randomBadges[UnityEngine.Random.Range(0, randomBadges.Length)];
            }
        }
        
        if (info.prefab != null) {
            currentLoadedBadgeInfo = info;
            // Parented to this transform without keeping world position, so the prefab's local
            // offset places it on the character.
            badge = Instantiate(info.prefab, transform, false);

            // track all meshes and materials in children
            if (badge != null) {
                MeshRenderer[] meshes = badge.GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; i < meshes.Length; ++i) {
                    // Original materials are cached once here; the alternate array is refilled on
                    // every swap so effects can be driven per frame.
                    trackers.Add(new BadgeMaterialTracker() {
                        mesh = meshes[i],
                        materials = meshes[i].materials,
                        alternate = new Material[meshes[i].materials.Length]
                    });
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds every tracked material through the delegate, optionally sets shader values on each
    /// result, then assigns the whole array to the renderer.
    /// </summary>
    private void SwapMaterials(ChangeMaterialDelegate del, System.Action<Material> setVars = null) {
        for (int j = 0; j < trackers.Count; ++j) {
            for (int i = 0; i < trackers[j].mesh.materials.Length; ++i) {
                // grab the alternate version of the material
                trackers[j].alternate[i] = del(trackers[j].materials[i]);

                if (setVars != null)
                    setVars(trackers[j].alternate[i]);

            }

            // swap materials
            trackers[j].mesh.materials = trackers[j].alternate;
        }
    }
}
