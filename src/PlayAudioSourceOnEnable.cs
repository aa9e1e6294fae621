/*
 * Plays the assigned audio source each time this component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayAudioSourceOnEnable : MonoBehaviour
{
    public AudioSource sourceToPlay;

    void OnEnable()
    {
        sourceToPlay.Play();
    }
}
