/*
 * Wraps this object's AudioSource in a WebRTC AudioStreamTrack, gives the source the clip of the
 * track's source, and starts playing it.
 */
using Unity.WebRTC;
using UnityEngine;
using UnityEngine.Android;

public class WebRTCClient : MonoBehaviour
{

    private AudioSource _audioSource;


    private MediaStream _mediaStream;

    private void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        AudioStreamTrack track = new AudioStreamTrack(_audioSource);
        _audioSource.clip = track.Source.clip;

        _audioSource.Play();

    }
}
