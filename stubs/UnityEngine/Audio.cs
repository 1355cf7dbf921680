// Stand-in of the Unity engine (not the engine itself): audio clips and sources, played on the unscaled clock.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private int _samples;
        private int _frequency;

        private AudioClip()
        {
        }

        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }

        public bool LoadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        // Position when not playing, or where the current play started.
        private float _position;
        private double _startClock;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public float time
        {
            get
            {
                Refresh();
                if (!_playing)
                {
                    return _position;
                }

                float played = _position + (float)System.Math.Max(0.0, Host.UnscaledTime - _startClock);
                return loop && clip != null && clip.length > 0f ? played % clip.length : played;
            }
            set
            {
                _position = value;
                _startClock = Host.UnscaledTime;
            }
        }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return _playing;
            }
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (isPlaying)
            {
                _position = 0f;
            }

            _playing = true;
            _startClock = Host.UnscaledTime + delay;
        }

        public void Stop()
        {
            _playing = false;
            _position = 0f;
        }

        public void Pause()
        {
            _position = time;
            _playing = false;
        }

        // A clip that is not looping stops once it has played to its end.
        private void Refresh()
        {
            if (_playing && !loop && (clip == null || _position + (Host.UnscaledTime - _startClock) >= clip.length - 1e-5))
            {
                _playing = false;
                _position = 0f;
            }
        }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }
}
