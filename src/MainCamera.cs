using System;
using UnityEngine;

/// <summary>
/// The scene's main camera: where the rest of the game finds it, its per-mixer audio sources and
/// the camera state others may override.
/// </summary>
public class MainCamera : MonoBehaviour
{
    public static MainCamera s_Instance;
    public static Camera Instance;
    public static Transform InstanceTransform;
    public static RenderTexture mainRenderTarget;
    // A valid state here takes the camera over (see Game.DesiredCameraPositioning).
    public static CameraState overrideCameraState;
    // The camera as it was before the HUD pass moved it; SecondaryCamera puts it back.
    public static CameraState cameraStateWas;

    public FieldOfViewSetter fovSetter;
    // One source per AudioMixerType, indexed by its value; missing ones are added on Awake.
    public AudioSource[] audioSources;

    public static Vector3 InstancePos
    {
        get { return InstanceTransform.position; }
        set { InstanceTransform.position = value; }
    }

    public static Quaternion InstanceRot
    {
        get { return InstanceTransform.rotation; }
        set { InstanceTransform.rotation = value; }
    }

    void Awake()
    {
        s_Instance = this;
        Instance = GetComponent<Camera>();
        InstanceTransform = transform;

        if (fovSetter == null)
        {
            fovSetter = GetComponent<FieldOfViewSetter>();
        }

        var sources = new AudioSource[Enum.GetValues(typeof(AudioMixerType)).Length];
        for (int i = 0; i < sources.Length; i++)
        {
            sources[i] = audioSources.GetElementOrDefault(i);
            if (sources[i] == null)
            {
                sources[i] = gameObject.AddComponent<AudioSource>();
            }
        }
        audioSources = sources;
    }

    public AudioSource GetSourceForType(AudioMixerType type)
    {
        return audioSources[(int)type];
    }

    public static void PlaySound(AudioClip clip, AudioMixerType type, float volume)
    {
        if (clip != null && s_Instance != null)
        {
            s_Instance.GetSourceForType(type).PlayOneShot(clip, volume);
        }
    }

    public static void AddCameraShake(float amount, float rotationAmount, float duration, float delay)
    {
        // Behaviour comes with the camera issue.
    }

    /// <summary>
    /// Grabs the rendered frame for a shared recording.
    /// </summary>
    public void UpdateAndCaptureSharingFrame()
    {
        // Behaviour comes with the camera issue.
    }
}
