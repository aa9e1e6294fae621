// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup: the mixer keeps the parameter
// values set on it and finds its groups by name; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        // The mixer's groups, each named as in the mixer ("Music", "SFX").
        public List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }

        // Every group whose name contains subPath (ignoring case), in the order they were added.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return groups.FindAll(g => !(g is null) && g.name != null
                && g.name.IndexOf(subPath, System.StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }
    }
}
