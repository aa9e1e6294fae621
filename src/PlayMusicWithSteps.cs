/*
 * Crossfades three looping music tracks in beat sync. Start gives each track its AudioSources and
 * builds the tracks array, so it must run before UpdateMusic. Each call to UpdateMusic chooses
 * currentlyMainTrack from game state, switching only at allowed beat points, and moves every
 * track's currentVolumeAmount toward playing or silent. Raising a track's volume from 0 unpauses
 * it and aligns it to the loudest track's bar position; reaching 0 pauses it. Beats come from
 * source time through bpm and introOffsetInBeats, and UpdateBeatCounter keeps prevFrameBeat and
 * beatsPlayedSinceStartedPlaying current for the switch checks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PlayMusicWithSteps : MonoBehaviour
{
    /// <summary>
    /// One looping clip, plus an optional source for intro licks, whose play or pause state follows
    /// its volume.
    /// </summary>
    [Serializable]
    public class Track
    {
        /// <summary>
        /// Set in Start; used to find the loudest track when this one starts.
        /// </summary>
        [NonSerialized]
        public PlayMusicWithSteps               parent;

        /// <summary>
        /// Cleared at the start of each UpdateMusic; keeps a track audible when it is not the main
        /// track.
        /// </summary>
        [NonSerialized]
        public bool                             shouldContinue;
        /// <summary>
        /// Consumed the next time the track starts, which plays one random lick.
        /// </summary>
        [NonSerialized]
        public bool                             playIntro;
        [NonSerialized]
        public AudioSource                      source;
        [NonSerialized]
        public AudioSource                      introSource;
        public AudioClip                        clip;
        public RandomSoundCollection            introLicks;
        /// <summary>
        /// Beats before beat 0 in the clip; TimeToBeat subtracts it.
        /// </summary>
        public float                            introOffsetInBeats;
        public float                            bpm = 96;
        public int                              beatsPerBar = 4;
        public float                            volume = 1;
        public float                            introVolume = 1;
        private float                           _currentVolumeAmount;
        public bool                             alwaysStartAtBeginning;
        [NonSerialized]
        public int                              beatsPlayedSinceStartedPlaying;
        /// <summary>
        /// A switch is allowed only on beats that are multiples of this value.
        /// </summary>
        public int                              allowChangeOnBeats = 1;
        [NonSerialized]
        public float                            prevFrameBeat;
        /// <summary>
        /// Shifts the beat boundaries that canChangeThisFrame checks.
        /// </summary>
        public float                            beatOffsetForBarChange = 0;
        public float                            fadeToInBeats = 1;

        /// <summary>
        /// The main source starts silent and is played then paused, so the isPlaying setter can
        /// resume it with UnPause. Both sources use the first mixer group matching "Music".
        /// </summary>
        public void Init(GameObject onObject)
        {
            this.source                         = onObject.AddComponent<AudioSource>();
            this.source.playOnAwake             = false;
            this.source.volume                  = 0;
            this.source.loop                    = true;
            this.source.clip                    = clip;
            this.source.outputAudioMixerGroup   = Utils.GetElementOrDefault(GlobalReferences.Instance.masterMixer.FindMatchingGroups("Music"), 0);
            this.source.Play();
            this.source.Pause();

            // The lick source exists only when introLicks is assigned; its clip is chosen when the
            // track starts.
            if (this.introLicks != null)
            {
                this.introSource                         = onObject.AddComponent<AudioSource>();
                this.introSource.playOnAwake             = false;
                this.introSource.volume                  = 0;
                this.introSource.clip                    = null;
                this.introSource.outputAudioMixerGroup   = Utils.GetElementOrDefault(GlobalReferences.Instance.masterMixer.FindMatchingGroups("Music"), 0);
            }
        }

        /// <summary>
        /// Used by MatchBarPercentage to detect repeated starts in the same bar.
        /// </summary>
        private int                             lastStartedInBar = -1;
        private int                             timesRepeatedInSameBar = -1;

        /// <summary>
        /// Volume change per second. At 96 bpm a beat is 0.625 s, so with fadeToInBeats 1 the speed
        /// is 1.6 and a full fade takes 0.625 s.
        /// </summary>
        public float fadeSpeed
        {
            get
            {
                return 1.0f / (this.secondsPerBeat * this.fadeToInBeats);
            }
        }

        public float currentVolumeAmount
        {
            get
            {
                return this._currentVolumeAmount;
            }

            // Sets isPlaying before the volumes, so a lick started by this call gets its volume at
            // once.
            set
            {
                this._currentVolumeAmount = value;
                this.isPlaying = this._currentVolumeAmount > 0.0f;

                this.source.volume = this.volume * value;
                if (this.introSource != null && this.introSource.isPlaying)
                {
                    this.introSource.volume = this.introVolume * value;
                    // While a lick plays, the main clip stays silent until intro beat 3.875 and
                    // ramps to full by 4.125.
                    this.source.volume *= Mathf.InverseLerp(3.875f, 4.125f, this.TimeToBeat(introSource.time));
                }
            }
        }

        /// <summary>
        /// True if either source is playing. The setter acts only on a change.
        /// </summary>
        public bool isPlaying
        {
            get
            {
                return this.source.isPlaying || (this.introSource != null && this.introSource.isPlaying);
            }

            set
            {
                if (value != isPlaying)
                {
                    this.beatsPlayedSinceStartedPlaying = 0;
                    if (value)
                    {
                        if (this.parent.loudestTrack != null)
                        {
                            this.MatchBarPercentage(this.parent.loudestTrack.bar);
                        }
                        this.source.UnPause();

                        if (this.playIntro && this.introSource != null)
                        {
                            this.introSource.clip = RandomSoundCollectionHelper.NextSound(this.introLicks);
                            this.introSource.Play();
                            this.playIntro        = false;
                        }
                    }
                    else
                    {
                        this.source.Pause();
                        if (this.introSource != null)
                        {
                            this.introSource.Stop();
                            this.introSource.clip = null;
                        }
                    }

                    // Syncing prevFrameBeat keeps the jump from counting as a beat crossing.
                    prevFrameBeat = beat;
                }
            }
        }

        public float secondsPerBeat
        {
            get
            {
                return 60.0f / this.bpm;
            }
        }

        /// <summary>
        /// At 96 bpm, 2.5 s is 4 beats; with introOffsetInBeats 1 this gives beat 3.
        /// </summary>
        public float TimeToBeat(float time)
        {
            return time / this.secondsPerBeat - this.introOffsetInBeats;
        }

        public float BeatToTime(float beatPos)
        {
            return (beatPos + this.introOffsetInBeats) * this.secondsPerBeat;
        }

        public float numBeatsInTrack
        {
            get
            {
                return this.TimeToBeat(this.clip.length);
            }
        }

        public float numBarsInTrack
        {
            get
            {
                return this.numBeatsInTrack / this.beatsPerBar;
            }
        }

        public float beat
        {
            get
            {
                return this.TimeToBeat(this.source.time);
            }

            // Past the clip end, the beat wraps to its position within the first bar: with 4 beats
            // per bar, beat 70 becomes 2. It is capped at the rounded track length, then clamped
            // to the clip.
            set
            {
                float timeToPlay = this.BeatToTime(value);
                if (timeToPlay >= this.clip.length)
                {
                    timeToPlay = this.BeatToTime(Mathf.Min(value % this.beatsPerBar, Mathf.Round(this.numBeatsInTrack)));
                }

                this.source.time = Mathf.Clamp(timeToPlay, 0.0f, this.clip.length);
            }
        }

        public float bar
        {
            get
            {
                return this.beat / this.beatsPerBar;
            }

            set
            {
                this.beat = value * this.beatsPerBar;
            }
        }

        /// <summary>
        /// Keeps barPos's fraction within the bar and moves this track to that fraction of its
        /// current bar, rounded up when more than 3/4 through. Single-bar tracks use bar 0.
        /// </summary>
        public void MatchBarPercentage(float barPos)
        {
            float fraction  = barPos % 1;
            int roundedBar  = Mathf.FloorToInt(this.bar);
            if (this.bar % 1 > 0.75f)
            {
                ++roundedBar;
            }
            if (!this.numBarsInTrack.IsAbout(1))
            {
                // A fraction over 0.5 lands one bar earlier. With 4 bars, current bar 2 and barPos
                // 3.7, the result is (2 + 3.7) % 4 = 1.7.
                if (fraction > 0.5f)
                {
                    fraction += this.numBarsInTrack - 1;
                }
            }
            else
            {
                roundedBar = 0;
            }
            roundedBar %= this.numBarsInTrack.RoundToInt();

            // The fourth consecutive start in the same bar moves one bar on;
            // timesRepeatedInSameBar goes 0, 1, 2 before that.
            if (roundedBar == lastStartedInBar && timesRepeatedInSameBar >= 2)
            {
                ++roundedBar;
                roundedBar %= this.numBarsInTrack.RoundToInt();
            }

            if (roundedBar != lastStartedInBar)
            {
                timesRepeatedInSameBar = 0;
                lastStartedInBar = roundedBar;
            }
            else
            {
                ++timesRepeatedInSameBar;
            }

            fraction  = (roundedBar + fraction) % this.numBarsInTrack;
            this.bar  = fraction;
            prevFrameBeat = beat;
        }

        /// <summary>
        /// Preloads the next lick and scales pitch by debugTimeScale on both sources. It counts at
        /// most one beat crossing per frame, and only while playing.
        /// </summary>
        public void UpdateBeatCounter(float pitch = 1)
        {
            if (introLicks != null)
            {
                RandomSoundCollectionHelper.PreloadNextClip(introLicks);
            }
            this.source.pitch = pitch * Game.debugTimeScale;
            if (this.introSource != null)
            {
                this.introSource.pitch = this.source.pitch;
            }

            if (this.isPlaying)
            {
                if (Utils.FloorToInt(this.prevFrameBeat) != Utils.FloorToInt(this.beat))
                {
                    ++this.beatsPlayedSinceStartedPlaying;
                }

                this.prevFrameBeat = this.beat;
            }
        }


        /// <summary>
        /// True when the main source is stopped, or when this frame crossed into a beat, shifted by
        /// beatOffsetForBarChange, that is a multiple of allowChangeOnBeats; with 4, those beats
        /// are 0, 4, 8 and so on.
        /// </summary>
        public bool canChangeThisFrame
        {
            get
            {
                int currentBeat = Utils.FloorToInt(this.beat + this.beatOffsetForBarChange);
                int prevBeat    = Utils.FloorToInt(this.prevFrameBeat + this.beatOffsetForBarChange);
                return !this.source.isPlaying || (currentBeat != prevBeat && currentBeat % this.allowChangeOnBeats == 0);
            }
        }
    }

    public Track                                menu;
    public Track                                intro;
    public Track                                solo;

    Track[]                                     tracks;
    [NonSerialized]
    public Track                                currentlyMainTrack;
    bool                                        rewind;
    float                                       pitchupAmnount;

    /// <summary>
    /// Seconds after a death during which gameplay keeps the non-menu music.
    /// </summary>
    public float                                keepRockingForTimeAfterDeath = 5;
    public float                                semiTonesToPitchPerSpeedup = 1;
    public bool                                 playMenuTrack = true;

    public float beatInSolo
    {
        get
        {
            var track = this.loudestTrack;
            if (track != null)
            {
                return track.beat % track.beatsPerBar;
            }
            return 0;
        }
    }

    /// <summary>
    /// Tracks are initialised before the array exists. Intro is parked just before the end of its
    /// first bar, at beat 3.99 in 4/4.
    /// </summary>
    void Start()
    {
        this.menu.Init(this.gameObject);
        this.solo.Init(this.gameObject);
        this.intro.Init(this.gameObject);
        this.tracks = new [] { this.menu, this.intro, this.solo };
        foreach (var track in this.tracks)
        {
            track.parent = this;
        }

        this.currentlyMainTrack                              = this.intro;
        this.intro.beat                                      = this.intro.beatsPerBar - 0.01f;
    }

    /// <summary>
    /// Intro counts at half weight, and 0.1 is always added, so the result runs from 0.1 to 2.6.
    /// </summary>
    public float totalMusicGrooviness
    {
        get
        {
            return this.intro.currentVolumeAmount * 0.5f +
                   this.solo.currentVolumeAmount          +
                   this.menu.currentVolumeAmount          + 0.1f;
        }
    }

    /// <summary>
    /// Only a strictly louder track replaces the current maximum, so ties keep the earliest of
    /// menu, intro, solo.
    /// </summary>
    Track loudestTrack
    {
        get
        {
            var max = this.tracks[0];
            foreach (var currentTrack in tracks)
            {
                if (currentTrack.currentVolumeAmount > max.currentVolumeAmount)
                {
                    max = currentTrack;
                }
            }
            return max;
        }
    }

    public void UpdateMusic()
    {
        playMenuTrack = true;
        // The first game before any death never plays the menu music. During gameplay, the menu
        // music plays only once the player has been dead longer than keepRockingForTimeAfterDeath.
        if (Game.Instance.numGamesSinceStartup == 0 && !Game.Instance.HasPlayerDied)
        {
            playMenuTrack = false;
        }
        else if (Game.Instance.IsInGameplay)
        {
            if (Game.Instance.timeSincePlayerLastDied < keepRockingForTimeAfterDeath || !Game.Instance.HasPlayerDied)
            {
                playMenuTrack = false;
            }
        }

        foreach (var currentTrack in tracks)
        {
            currentTrack.shouldContinue = false;
        }

        // Clearing the main track fades every track out.
        if (Game.Instance.mainButtons.shouldMuteSoundForAd)
        {
            this.currentlyMainTrack = null;
        }
        else if (playMenuTrack)
        {
            // Switching to the menu waits for an allowed beat on the current track.
            if (currentlyMainTrack != menu && (currentlyMainTrack == null || currentlyMainTrack.canChangeThisFrame))
            {
                currentlyMainTrack                              = this.menu;
            }
        }
        else
        {
            if (this.currentlyMainTrack == null)
            {
                // Starting from silence waits for stepping, and sets intro to beatsPerBar - 4,
                // which is beat 0 in 4/4.
                if (Game.Instance.HasPlayerStartedStepping)
                {
                    currentlyMainTrack                          = this.intro;
                    this.intro.playIntro                        = true;
                    this.intro.beat                             = this.intro.beatsPerBar - 4;
                }
            }
            else if (currentlyMainTrack == menu)
            {
                if (currentlyMainTrack.canChangeThisFrame)
                {
                    if (!this.menu.isPlaying)
                    {
                        this.intro.beat                         = this.intro.beatsPerBar - 4;
                    }
                    currentlyMainTrack                          = this.intro;
                    this.intro.playIntro                        = true;
                }
            }
            else
            {
                // Intro must play more than half a bar and solo more than 1.5 bars before
                // swapping. The swap then happens late in the bar: in 4/4 with the target's
                // fadeToInBeats 1, from beat 3.5 of the bar onward.
                if (this.currentlyMainTrack.beatsPlayedSinceStartedPlaying > this.currentlyMainTrack.beatsPerBar * (this.currentlyMainTrack == this.intro ? 0.5f : 1.5f))
                {
                    var swapToTrack = this.currentlyMainTrack == this.solo ? this.intro : this.solo;
                    if (this.currentlyMainTrack.beat % this.currentlyMainTrack.beatsPerBar >= this.currentlyMainTrack.beatsPerBar - swapToTrack.fadeToInBeats * 0.5f)
                    {
                        currentlyMainTrack = swapToTrack;
                    }
                }
            }

            if (currentlyMainTrack == intro)
            {
                // The menu keeps sounding under intro only past beat 8 and before the last half
                // beat of its bar, so it drops out at a bar end.
                menu.shouldContinue = menu.isPlaying && menu.beat >= 8 && menu.beat % menu.beatsPerBar < menu.beatsPerBar - 0.5f;
            }
        }

        foreach (var currentTrack in tracks)
        {
            var shouldPlay = currentTrack.shouldContinue  || (currentTrack == currentlyMainTrack);
            // When there is a main track, every track fades at its speed.
            var fadeSpeed = currentTrack.fadeSpeed;
            if (currentlyMainTrack != null)
            {
                fadeSpeed = currentlyMainTrack.fadeSpeed;
            }
            currentTrack.currentVolumeAmount = Utils.MoveUnilateralTowards(currentTrack.currentVolumeAmount, shouldPlay, Game.unscaledDeltaTime * fadeSpeed);
            
            currentTrack.UpdateBeatCounter();
        }


    }
}
