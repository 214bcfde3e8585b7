using TelraNix.Bastille.Audio;
using Microsoft.Xna.Framework.Input;
namespace TelraNix.Bastille
{
	internal static class LocalExtensions
	{
		public static void Play(this Songs song)
		{
			// Does nothing while music is switched off in the debug settings.
			if (!DebugSettings.MusicEnabled) { return; }
			else { Music.Play(song); }
		}

		public static void Play(this SoundEffects soundEffect)
		{
			if (!DebugSettings.SfxEnabled) { return; }
			else { Sounds.Play(soundEffect); }
		}

		/// <summary>
		/// The layer as a depth of the back-to-front sprite batch: the first layers are in front.
		/// </summary>
		public static float ToFloat(this SpriteLayers layer)
		{
			// Maps 0 to MAXIMUM onto 0 to 1. For example, with MAXIMUM at 10, layer 5 gives 0.5.
			return (float)layer / (float)SpriteLayers.MAXIMUM;
		}

		/// <summary>
		/// The rail direction of a direction: Up is North.
		/// </summary>
		public static CardinalDirections ToRailDirection(this Directions direction)
		{
			switch (direction)
			{
				case Directions.Up: return CardinalDirections.North;
				case Directions.Down: return CardinalDirections.South;
				case Directions.Left: return CardinalDirections.West;
				case Directions.Right: return CardinalDirections.East;
				// Two-sided and axis directions give None.
				default: return CardinalDirections.None;
			}
		}

		/// <summary>
		/// Indexed by the MoveSpeeds value. At 256 sub-pixels to the pixel, 32 is 1/8 px and 512 is
		/// 2 px per frame.
		/// </summary>
		private static readonly int[] MoveSpeedVelocityTable = { 0, 32, 64, 128, 256, 512 };

		/// <summary>
		/// Sub-pixels per frame of a speed.
		/// </summary>
		public static int ValueInSubpixels(this MoveSpeeds speed)
		{
			// A speed whose value is past index 5 throws IndexOutOfRangeException.
			return MoveSpeedVelocityTable[(int)speed];
		}

		/// <summary>
		/// Pixels per frame of a speed.
		/// </summary>
		public static float Value(this MoveSpeeds speed)
		{
			// For example, 64 sub-pixels give 0.25 px per frame.
			return speed.ValueInSubpixels() / 256f;
		}

		public static string GetShortName(this Keys key)
		{
			return key.ToString();
		}

		public static string ToLocalizedString(this Keys key)
		{
			return key.ToString();
		}

		public static string GetShortName(this PlayerActions action)
		{
			return action.ToString();
		}

		public static string ToLocalizedString(this RotationDirections rotation)
		{
			return rotation.ToString();
		}

		public static string ToLocalizedString(this Directions direction)
		{
			return direction.ToString();
		}

		public static string ToLocalizedString(this MoveSpeeds speed)
		{
			return speed.ToString();
		}

		public static string ToLocalizedString(this SwitchModes mode)
		{
			return mode.ToString();
		}

		public static string ToLocalizedString(this GadgetStyles style)
		{
			return style.ToString();
		}
	}
}
