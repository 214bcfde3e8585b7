using TelraNix.Engine;
using TelraNix.Engine.Core;

namespace TelraNix.Bastille
{
	internal static class LocalExtensions
	{
		public static void Play(this Songs song)
		{
			if (!DebugSettings.MusicEnabled) { return; }
			else { Music.Play(song); }
		}

		public static void Play(this SoundEffects soundEffect)
		{
			if (!DebugSettings.SfxEnabled) { return; }
			else { Sounds.Play(soundEffect); }
		}
	}
}
