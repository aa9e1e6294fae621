// Stand-in for UnityEngine.Animation, AnimationClip, AnimationEvent, AnimationState, Animator and
// CanvasGroup: keep their values; a played clip counts as playing for its length in game time;
// nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class AnimationState
    {
        public string name { get; set; }
        public AnimationClip clip { get; set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float weight { get; set; }
        public float length => clip is null ? 0f : clip.length;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationState playing;
        float playedAt;

        public void AddClip(AnimationClip clip, string newName)
        {
            this[newName].clip = clip;
        }

        // A state named for the first time is made on the spot (with no clip) so placeholders work.
        public AnimationState this[string name]
        {
            get
            {
                // Unity returns null for a name that has no state.
                if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState { name = name };
                return s;
            }
        }

        public bool Play(string animation)
        {
            playing = this[animation];
            playing.enabled = true;
            playing.weight = 1f;
            playing.time = 0f;
            playedAt = Time.time;
            // Always true; Unity returns false when no state has that name.
            return true;
        }

        public bool isPlaying => playing != null && (Time.time - playedAt) * playing.speed < playing.length;

        /// <summary>
        /// Does nothing here, while Unity poses the object from the enabled states at their current
        /// times.
        /// </summary>
        public void Sample() { }
    }

    public class Animator : Behaviour
    {
        public string lastPlayedState { get; private set; }
        public string lastTrigger { get; private set; }

        public void Play(string stateName) { lastPlayedState = stateName; }
        public void SetTrigger(string name) { lastTrigger = name; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
