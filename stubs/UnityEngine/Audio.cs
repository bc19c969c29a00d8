// Stand-in for the Unity engine: AudioSource and AudioClip; they keep their state and play nothing, a clip "plays" for its length.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		int _samples;
		int _frequency;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip._samples = lengthSamples;
			clip._frequency = frequency;
			return clip;
		}

		public float length { get { return _frequency > 0 ? (float)_samples / _frequency : 0f; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		bool _playing;
		bool _paused;
		float _delay;
		float _time;

		public bool isPlaying { get { return _playing; } }
		public float time { get { return _time; } set { _time = value; } }

		private void OnEnable()
		{
			if (playOnAwake)
			{
				Play();
			}
		}

		private void OnDisable()
		{
			Stop();
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		public void PlayDelayed(float delay)
		{
			if (!_paused)
			{
				_time = 0f;
			}
			_paused = false;
			_delay = delay;
			_playing = clip != null;
		}

		public void Pause()
		{
			_paused = _playing;
			_playing = false;
		}

		public void Stop()
		{
			_playing = false;
			_paused = false;
			_time = 0f;
		}

		private void Update()
		{
			if (!_playing)
			{
				return;
			}
			// Playback time advances by a fixed 1/60 second per frame times pitch, not by audio
			// actually output as in Unity.
			float dt = Time.unscaledDeltaTime;
			if (_delay > 0f)
			{
				_delay -= dt;
				return;
			}
			_time += dt * pitch;
			if (_time >= clip.length)
			{
				if (loop && clip.length > 0f)
				{
					_time %= clip.length;
				}
				else
				{
					Stop();
				}
			}
		}
	}
}
