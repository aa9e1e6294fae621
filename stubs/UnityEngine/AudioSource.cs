// Stand-in for UnityEngine.AudioSource and AudioClip: keep the values set on them and track play
// state against the simulated unscaled clock (a clip with a length stops once it has run out);
// no sound is made.
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2 }

    public class AudioClip : Object
    {
        // Unity reads these from the audio data; here they are set on the placeholder.
        public float length { get; set; }
        public AudioDataLoadState loadState { get; set; } = AudioDataLoadState.Loaded;

        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
    }

    public class AudioSource : Behaviour
    {
        bool playing, paused;
        float startedAt, startPos, pitchValue = 1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float pitch
        {
            get => pitchValue;
            set { if (Running) { startPos = RawPosition; startedAt = Time.unscaledTime; } pitchValue = value; }
        }

        bool Running => playing && !paused;
        float Length => clip is null ? 0f : clip.length;
        float RawPosition => startPos + Mathf.Max(0f, Time.unscaledTime - startedAt) * pitchValue;

        // A non-looping clip of known length stops by itself once played through.
        void Refresh()
        {
            if (Running && !loop && Length > 0f && RawPosition >= Length) { playing = false; startPos = 0f; }
        }

        public bool isPlaying { get { Refresh(); return Running; } }

        public float time
        {
            get
            {
                Refresh();
                if (!Running) return startPos;
                float p = RawPosition;
                return loop && Length > 0f ? p % Length : p;
            }
            set { startPos = value; startedAt = Time.unscaledTime; }
        }

        public void Play()
        {
            if (playing) startPos = 0f;
            playing = true;
            paused = false;
            startedAt = Time.unscaledTime;
        }

        public void PlayDelayed(float delay) { Play(); startedAt += delay; }

        public void Pause()
        {
            if (!Running) return;
            startPos = time;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startedAt = Time.unscaledTime;
        }

        public void Stop() { playing = paused = false; startPos = 0f; }

        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
