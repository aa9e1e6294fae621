/*
 * Persists one DateTime in PlayerPrefs as the decimal text of its ToBinary long. It uses the same
 * generation-based cache and write-through setter as the integer inventory item. A missing key
 * reads as "0", which maps to defaultValue. Text that is not a valid integer makes Convert.ToInt64
 * throw a FormatException. The timing helpers measure against UnbiasedTime.Now.
 */
using UnityEngine;
using System;

public class SavedDate
{
    
    #region Vars
    public string name;

    public DateTime defaultValue;

    int loadedGenerationId;
    bool hasChangedSinceLoaded;
    DateTime tempValue;
    #endregion

    public void Save()
    {
        if (hasChangedSinceLoaded)
        {
            loadedGenerationId = Inventory.currentGenerationId;
            PlayerPrefs.SetString(name, tempValue.ToBinary().ToString());
            hasChangedSinceLoaded = false;
        }
    }

    #region Properties
    public DateTime Value
    {
        get
        {
            if (loadedGenerationId != Inventory.currentGenerationId)
            {
                hasChangedSinceLoaded = false;
                loadedGenerationId = Inventory.currentGenerationId;

                long ticks = Convert.ToInt64(PlayerPrefs.GetString(name, "0"));
                tempValue = ticks == 0 ? defaultValue : DateTime.FromBinary(ticks);
            }

            return tempValue;
        }

        set
        {
            if (!hasChangedSinceLoaded || this.Value != value)
            {
                tempValue = value;
                loadedGenerationId = Inventory.currentGenerationId;
                hasChangedSinceLoaded = true;
                this.Save();
            }
        }
    }

    /// <summary>
    /// This is true whenever the stored or default value has non-zero ticks, so a non-zero
    /// defaultValue counts as set.
    /// </summary>
    public bool HasBeenSet
    {
        get { return Value.Ticks != 0; }
    }

    public void SetToNow()
    {
        Value = UnbiasedTime.Now;
    }

    /// <summary>
    /// Setting a span stores an absolute deadline: a set of 10 minutes stores now plus 10 minutes.
    /// </summary>
    public TimeSpan TimeUntil
    {
        get { return Value - UnbiasedTime.Now; }
        set { Value = UnbiasedTime.Now + value; }
    }

    public TimeSpan TimeSince
    {
        get { return UnbiasedTime.Now - Value; }
        set { Value = UnbiasedTime.Now - value; }
    }

    /// <summary>
    /// An unset date is never reported as passed, even though its TimeUntil is negative.
    /// </summary>
    public bool HasBeenPassed
    {
        get { return HasBeenSet ? TimeUntil.TotalMilliseconds < 0 : false; }
    }
    #endregion
}
