using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
	/// <summary>
	/// Plays and stops the app's sounds. No sound output exists here: it keeps which sounds are
	/// playing and writes each play and stop to the log.
	/// </summary>
	public class AudioManagerScript : Manager
	{
		private static AudioManagerScript s_instance;
		private readonly HashSet<SoundIDEnum> _playing = new HashSet<SoundIDEnum>();

		public static AudioManagerScript Instance
		{
			get { return s_instance; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		public bool IsPlaying(SoundIDEnum soundID)
		{
			return _playing.Contains(soundID);
		}

		public void Play(SoundIDEnum soundID, float volume = 1f)
		{
			_playing.Add(soundID);
			Debug.Log("AudioManagerScript: play " + soundID + (volume != 1f ? " at " + volume : string.Empty));
		}

		/// <summary>Stops the sound, faded out with the given curve when one is given.</summary>
		public void Stop(SoundIDEnum soundID, LeanTweenType fadeType = LeanTweenType.notUsed)
		{
			if (_playing.Remove(soundID))
				Debug.Log("AudioManagerScript: stop " + soundID + (fadeType != LeanTweenType.notUsed ? " (" + fadeType + " fade)" : string.Empty));
		}
	}
}
