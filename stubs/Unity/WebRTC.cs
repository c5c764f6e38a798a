// Stand-in for the Unity.WebRTC package's MediaStream and AudioStreamTrack (package not rebuilt; see README).
using UnityEngine;

namespace Unity.WebRTC
{
    public class MediaStream
    {
    }

    public class AudioStreamTrack
    {
        public AudioStreamTrack(AudioSource source)
        {
            Source = source;
        }

        public AudioSource Source { get; }
    }
}
