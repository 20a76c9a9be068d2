// Stand-in for the engine's AudioClip and AudioSource (UnityEngine): nothing is heard. A source
// keeps its settings and counts as playing from Play until its clip's length has passed on the
// engine's clock (at its pitch), or until Stop/Pause; a looping source plays until stopped.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		/// <summary>Length in seconds: 0 for a blank placeholder clip, or the length that the clip's
		/// JSON file (Resources/Audio/<name>.json) gives, as a silent clip of that length.</summary>
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		bool _playing;
		float _startedAt;
		float _pausedAt;
		bool _paused;

		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public float pitch { get; set; } = 1f;

		public bool loop { get; set; }

		public bool playOnAwake { get; set; } = true;

		static float Now { get { return Time.realtimeSinceStartup; } }

		/// <summary>Seconds of the clip played so far.</summary>
		public float time {
			get {
				if (!_playing && !_paused)
					return 0f;
				float played = ((_paused ? _pausedAt : Now) - _startedAt) * pitch;
				float length = clip == null ? 0f : clip.length;
				if (length <= 0f)
					return 0f;
				return loop ? played % length : Mathf.Min(played, length);
			}
		}

		public bool isPlaying {
			get {
				if (!_playing || _paused)
					return false;
				if (clip == null)
					return false;
				if (loop)
					return true;
				return (Now - _startedAt) * pitch < clip.length;
			}
		}

		public void Play()
		{
			if (_paused) {
				// After Pause, Play continues from where it stopped.
				_startedAt += Now - _pausedAt;
				_paused = false;
				return;
			}
			_playing = true;
			_startedAt = Now;
		}

		public void Pause()
		{
			if (!_playing || _paused)
				return;
			_paused = true;
			_pausedAt = Now;
		}

		public void Stop()
		{
			_playing = false;
			_paused = false;
		}
	}
}
