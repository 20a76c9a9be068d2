// Stand-in for the engine's ParticleSystem (UnityEngine): emits nothing; keeps whether it plays.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool _playing = true;

		public bool isPlaying { get { return _playing; } }

		public void Play()
		{
			_playing = true;
		}

		public void Stop()
		{
			_playing = false;
		}
	}
}
