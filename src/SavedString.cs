/*
 * Caches one string from PlayerPrefs under name, with defaultValue used when the key is missing.
 * The cache is reloaded when Inventory.currentGenerationId changes. Each assignment writes through
 * immediately, because Save runs inside the setter and leaves the flag that gates the next write
 * cleared.
 */
using UnityEngine;

public class SavedString
{

    #region Vars
    public string name;

    public string defaultValue;

    int loadedGenerationId;
    bool hasChangedSinceLoaded;
    string tempValue;
    #endregion

    public void Save()
    {
        if (hasChangedSinceLoaded)
        {
            loadedGenerationId = Inventory.currentGenerationId;
            PlayerPrefs.SetString(name, tempValue);
            hasChangedSinceLoaded = false;
        }
    }

    #region Properties
    public string Value
    {
        get
        {
            if (loadedGenerationId != Inventory.currentGenerationId)
            {
                hasChangedSinceLoaded = false;
                loadedGenerationId = Inventory.currentGenerationId;
                tempValue = PlayerPrefs.GetString(name, defaultValue);
            }

            return tempValue;
        }

        set
        {
            if (!hasChangedSinceLoaded || Value != value)
            {
                tempValue = value;
                loadedGenerationId = Inventory.currentGenerationId;
                hasChangedSinceLoaded = true;
                Save();
            }
        }
    }
    #endregion
}
