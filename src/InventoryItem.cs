/*
 * Wraps one integer kept in PlayerPrefs under name and caches it in memory. The cache is reloaded
 * whenever Inventory.currentGenerationId differs from the generation last loaded. A set writes
 * through at once, because Save runs inside the setter and clears the dirty flag. With an empty
 * name no PlayerPrefs access happens, so the value lives only in memory and starts at 0, not at
 * defaultValue.
 */
using UnityEngine;

public class InventoryItem
{

    #region Vars
    public string name;

    public int defaultValue;

    int loadedGenerationId;
    bool hasChangedSinceLoaded;
    int tempValue;
    #endregion

    public void Save()
    {
        if (hasChangedSinceLoaded && !string.IsNullOrEmpty(name))
        {
            loadedGenerationId = Inventory.currentGenerationId;
            PlayerPrefs.SetInt(name, tempValue);
            hasChangedSinceLoaded = false;
        }
    }

    /// <summary>
    /// Raises only, and returns the resulting value: with 5 stored, SetMax(3) returns 5, while
    /// SetMax(8) stores and returns 8.
    /// </summary>
    public int SetMax(int max)
    {
        if (max > this.Value)
        {
            this.Value = max;
        }
        return this.Value;
    }

    #region Properties
    public int Value
    {
        get
        {
            if (loadedGenerationId != Inventory.currentGenerationId && !string.IsNullOrEmpty(name))
            {
                hasChangedSinceLoaded = false;
                loadedGenerationId = Inventory.currentGenerationId;
                tempValue = PlayerPrefs.GetInt(name, defaultValue);
            }

            return tempValue;
        }

        set
        {
            if (!hasChangedSinceLoaded || value != Value)
            {
                tempValue = value;
                loadedGenerationId = Inventory.currentGenerationId;
                hasChangedSinceLoaded = true;
                this.Save();
            }
        }
    }

    public static implicit operator int(InventoryItem item)
    {
        return item.Value;
    }

    /// <summary>
    /// Any non-zero value reads as true, and writing true stores 1.
    /// </summary>
    public bool Bool
    {
        get { return !(Value == 0); }

        set
        {
            if (Bool != value)
            {
                Value = value ? 1 : 0;
            }
        }
    }
    #endregion
}
