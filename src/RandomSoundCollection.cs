/*
 * Picks clips at random while making recent picks less likely, through a short queue of 1-based
 * clip numbers. Each draw appends its pick to the queue's end and returns the entry shifted off
 * the front, so a clip is chosen some draws before it plays and the front one can be preloaded.
 * Deserialization resets the queue; the helper extensions are null-checked entry points.
 */
using AdvancedFilters;
using System.Collections.Generic;
using UnityEngine;

[UnityEngine.CreateAssetMenu]
public class RandomSoundCollection : ScriptableObject, ISerializationCallbackReceiver
{
	public List<AudioClip> clips = new List<AudioClip>();

	public int forceFirstAsIndex = 0;
    public float minTimeBetweenPlays = 0;
    private float lastPlayedAtTime = -100;
    /// <summary>
    /// Weights by queue age: element 0 applies to the newest pick, the last to the oldest; the
    /// length sets the queue length.
    /// </summary>
    public float[] chanceRegrowth = new float[]{0.01f, 0.1f, 0.5f};
    public float volume = 1f;

    private int[] queuedSounds;

    private int totalClipsQueued = 0;

    /// <summary>
    /// Multiplies the weights for each slot holding this sound: with the defaults and queue
    /// [2,5,2], sound 2 gets 0.5 times 0.01 = 0.005; an unqueued sound gets 1.
    /// </summary>
    public float GetChance(int sound)
    {
        float chanceMultiplier = 1.0f;
        int max = queuedSounds.Length;

        for (int i = 0; i < max; ++i)
        {
            if (Utils.GetElementOrDefault(queuedSounds, i) == sound)
            {
                chanceMultiplier *= chanceRegrowth[max - i - 1];
            }
        }

        return chanceMultiplier;
    }

    public int GetNextSoundToPlay()
    {
        totalClipsQueued++;
        if (clips == null)
            return 0;

        int max = clips.Count;

        if (max <= 0)
            return 0;

        float totalChanceOfAll = 0;
        
        // Clip numbers run from 1 to Count; 0 in the queue means no sound.
        for (int i = 1; i <= max; ++i)
        {
            totalChanceOfAll += GetChance(i);
        }

        float randomNumber = Random.value * totalChanceOfAll;

        float cumulativeSoFar = 0;
        int soundToPlay = 0;

        // The first draw takes the forced clip; after priming, it is the first one returned.
        if (totalClipsQueued == 1 && forceFirstAsIndex > 0 && forceFirstAsIndex <= max)
        {
            soundToPlay = forceFirstAsIndex;
        }
        else
        {
            for (int i = 1; i <= max; ++i)
            {
                cumulativeSoFar += GetChance(i);

                // Random.value can be 1, making randomNumber equal the total; then nothing matches
                // and 0 is queued.
                if (randomNumber < cumulativeSoFar)
                {
                    soundToPlay = i;
                    break;
                }
            }
        }

        // A pick plays chanceRegrowth.Length draws after it was chosen.
        int recordedSound = queuedSounds[0];

        for (int i = 1; i < queuedSounds.Length; ++i)
        {
            queuedSounds[i - 1] = queuedSounds[i];
        }

        queuedSounds[queuedSounds.Length - 1] = soundToPlay;

        return recordedSound;
    }

    public AudioClip __GetNextSoundToPlayInternal()
    {
    	// Priming first fills the queue; preloading afterwards starts loading the clip now at the
    	// front.
    	__PreloadNextClipInternal();
        int nextSound = GetNextSoundToPlay();
        __PreloadNextClipInternal();
    	
        if(nextSound > 0 && nextSound <= clips.Count)
            return clips[nextSound-1];
        return null;
    }

    #region Backwards compatibility
    public void __PlayNextSoundInternal(AudioMixerType mixerGroup, float volumeScale)
    {
    	__PreloadNextClipInternal();
        // Throttled calls leave the queue unchanged; the -100 start lets a first call through for
        // any minimum under 100 seconds.
        if (Game.unscaledTime - lastPlayedAtTime < minTimeBetweenPlays)
        {
            return;
        }
        lastPlayedAtTime = Game.unscaledTime;

        AudioClip clip = __GetNextSoundToPlayInternal();

        if (clip != null)
        {
            Utils.Play(clip, mixerGroup, volumeScale * volume);
        }
    }
    #endregion
    
    public bool __PreloadNextClipInternal()
    {
    	// With three weights, the first call makes three draws.
    	while(totalClipsQueued < chanceRegrowth.Length)
    	{
    		GetNextSoundToPlay();
    	}
    	
    	int soundNumber = queuedSounds[0];
        bool successfullyLoaded = false;
        
        if(soundNumber > 0 && soundNumber <= clips.Count)
        {
            AudioClip clip = clips[soundNumber - 1];

	        // Loading is requested only from Unloaded; the result is true only once fully Loaded.
	        if (clip != null && clip.loadState == AudioDataLoadState.Unloaded)
	        {
	            clip.LoadAudioData();
	        }
	
	        if (clip != null)
	        {
	            successfullyLoaded = (clip.loadState == AudioDataLoadState.Loaded);
	        }
        }
        
        return successfullyLoaded;
    }

    public void OnBeforeSerialize()
    {
    }

	public bool RemoveMissingFiles()
	{
		bool hasModified = false;
		for (int i = clips.Count-1; i >= 0; --i)
		{
			if(clips[i] == null)
			{
				clips.RemoveAt(i);
				hasModified = true;
			}
		}

		return hasModified;
	}

	public void OnAfterDeserialize()
	{
		RemoveMissingFiles();

		// A fresh zero queue sized to chanceRegrowth; the reset count makes the next use prime it
		// again.
		totalClipsQueued = 0;
		lastPlayedAtTime = -100;
        queuedSounds = new int[chanceRegrowth.Length];
	}

}

public static class RandomSoundCollectionHelper
{
    /// <summary>
    /// This function preloads the next clip if it needs loading. Useful for pauses and time where it is loading a sound is not a problem.
    /// </summary>
    public static void PreloadNextClip(this RandomSoundCollection collection)
    {
        if (collection != null)
        {
            collection.__PreloadNextClipInternal();
        }
    }

	public static void PlayNextSound(this RandomSoundCollection collection, AudioMixerType mixerGroup, float volumeScale = 1.0f)
    {
        if (collection != null)
        {
            collection.__PlayNextSoundInternal(mixerGroup, volumeScale);
        }
    }

    public static AudioClip NextSound(this RandomSoundCollection collection)
    {
        if (collection != null)
        {
            return collection.__GetNextSoundToPlayInternal();
        }
        return null;
    }
}
