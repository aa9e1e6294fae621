using System;
using System.Collections.Generic;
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

    class Shake
    {
        public float amount;
        public float rotationAmount;
        public float duration;
        public float startTime;
    }

    static List<Shake> s_shakes = new List<Shake>();
    RenderTexture m_sharingFrame;

    /// <summary>
    /// Shakes the picture by up to amount units and rotationAmount degrees, starting after delay
    /// seconds and fading out over duration.
    /// </summary>
    public static void AddCameraShake(float amount, float rotationAmount, float duration, float delay)
    {
        s_shakes.Add(new Shake { amount = amount, rotationAmount = rotationAmount, duration = duration, startTime = Game.unscaledTime + delay });
    }

    /// <summary>
    /// Before the camera draws, its pose is kept in cameraStateWas and the shakes are added to it
    /// for this picture only; SecondaryCamera puts the kept pose back after the HUD pass, so the
    /// camera's movers never see the shake.
    /// </summary>
    void OnPreCull()
    {
        cameraStateWas = new CameraState { pos = InstancePos, rot = InstanceRot, fov = fovSetter.desiredXFieldOfView };

        Vector3 offset = Vector3.zero;
        Vector3 angles = Vector3.zero;
        float now = Game.unscaledTime;
        for (int i = s_shakes.Count - 1; i >= 0; i--)
        {
            Shake shake = s_shakes[i];
            float t = now - shake.startTime;
            if (t >= shake.duration)
            {
                s_shakes.RemoveAt(i);
            }
            else if (t >= 0f)
            {
                float fade = 1f - t / shake.duration;
                offset += UnityEngine.Random.insideUnitSphere * (shake.amount * fade);
                angles += UnityEngine.Random.insideUnitSphere * (shake.rotationAmount * fade);
            }
        }
        InstancePos += InstanceRot * offset;
        InstanceRot *= Quaternion.Euler(angles.x, angles.y, angles.z);

        // The world is drawn into a screen-sized target that the HUD camera draws over and then
        // copies to the screen.
        if (mainRenderTarget == null || mainRenderTarget.width != Screen.width || mainRenderTarget.height != Screen.height)
        {
            mainRenderTarget = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
        }
        Instance.targetTexture = mainRenderTarget;
    }

    /// <summary>
    /// Grabs the rendered frame for a shared recording: while the gameplay recorder records, the
    /// world as drawn so far, before the HUD, is copied into the sharing frame.
    /// </summary>
    public void UpdateAndCaptureSharingFrame()
    {
        RecordGameplay recorder = Game.Instance.mainButtons.gameplayRecorder;
        if (recorder == null || !recorder.IsRecording || mainRenderTarget == null)
        {
            return;
        }
        if (m_sharingFrame == null)
        {
            m_sharingFrame = new RenderTexture(mainRenderTarget.width / 2, mainRenderTarget.height / 2, 0, RenderTextureFormat.ARGB32);
        }
        Graphics.Blit(mainRenderTarget, m_sharingFrame);
    }
}
