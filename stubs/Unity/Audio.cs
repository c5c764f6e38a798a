// Stand-in for Unity's AudioClip, AudioSource, Microphone and UnityEngine.Android.Permission (engine not rebuilt; see README).
using System;
using System.Diagnostics;
using System.Globalization;

namespace UnityEngine.Android
{
    public static class Permission
    {
        public const string Microphone = "android.permission.RECORD_AUDIO";
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] _data;
        // Set by Microphone: brings the recorded samples up to date before a read.
        internal Action BeforeRead;

        private AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }

        // Reads wrap around the clip's end.
        public bool GetData(float[] data, int offsetSamples)
        {
            BeforeRead?.Invoke();
            for (int i = 0; i < data.Length; i++)
                data[i] = _data[(offsetSamples * channels + i) % _data.Length];
            return true;
        }

        // Writes wrap around the clip's end; at most one clip length is written.
        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < Math.Min(data.Length, _data.Length); i++)
                _data[(offsetSamples * channels + i) % _data.Length] = data[i];
            return true;
        }

        internal float this[int index] { get => _data[index]; set => _data[index] = value; }

        internal float Peak()
        {
            float peak = 0f;
            foreach (float f in _data)
                peak = Math.Max(peak, Math.Abs(f));
            return peak;
        }
    }

    public class AudioSource : Behaviour
    {
        private DateTime _playEnd, _reported;
        private int _plays;

        public AudioClip clip { get; set; }
        public bool isPlaying => DateTime.UtcNow < _playEnd;

        // No sound device: reports what would play when playing starts (after a second of silence),
        // then at most once a second with the count of plays since.
        public void Play()
        {
            if (clip == null)
            {
                Debug.Log("AudioSource.Play: no clip");
                return;
            }
            DateTime now = DateTime.UtcNow;
            bool starts = now > _playEnd.AddSeconds(1);
            _playEnd = now.AddSeconds(clip.length);
            _plays++;
            if (!starts && now < _reported.AddSeconds(1))
                return;
            Debug.Log(string.Format(CultureInfo.InvariantCulture, starts ? "AudioSource.Play: '{0}' {1} samples, peak {2:0.00}"
                : "AudioSource.Play: '{0}' {3} plays, peak {2:0.00}", clip.name, clip.samples, clip.Peak(), _plays));
            _reported = now;
            _plays = 0;
        }
    }

    // One stand-in device whose clip fills with a 440 Hz tone (amplitude 0.5) as real time passes.
    public static class Microphone
    {
        private const string Device = "Stand-in microphone (440 Hz test tone)";
        private static AudioClip _clip;
        private static bool _loop;
        private static Stopwatch _clock;
        private static long _written;

        public static string[] devices => new[] { Device };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            _clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            _clip.BeforeRead = Record;
            _loop = loop;
            _written = 0;
            _clock = Stopwatch.StartNew();
            return _clip;
        }

        private static void Record()
        {
            if (_clock == null)
                return;
            long now = (long)(_clock.Elapsed.TotalSeconds * _clip.frequency);
            if (!_loop && now >= _clip.samples)
                now = _clip.samples;
            for (long n = Math.Max(_written, now - _clip.samples); n < now; n++)
                _clip[(int)(n % _clip.samples)] = 0.5f * (float)Math.Sin(2 * Math.PI * 440 * n / _clip.frequency);
            _written = now;
            if (!_loop && now >= _clip.samples)
                _clock = null;
        }

        public static int GetPosition(string deviceName)
        {
            Record();
            return _clock == null ? 0 : (int)(_written % _clip.samples);
        }
    }
}
