/*
 * Holds the sound effects' volume and tracks looping sound instances in a single static list
 * shared by every SoundPlayer. AddLoopingSound prunes disposed and stopped instances before
 * adding, so the list drops finished sounds. Pause and Resume touch only instances in the matching
 * state. Clear stops every live instance and empties the list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace TelraNix.Bastille.Audio
{
    /// <summary>
    /// The sound effects' master switch and volume, and the looping sounds that are playing.
    /// </summary>
    public class SoundPlayer : IGameComponent
    {
        private static readonly List<SoundEffectInstance> LoopingSounds = new List<SoundEffectInstance>();

        public bool SfxEnabled { get; set; }

        /// <summary>
        /// The settings' sound effects volume (0-10) as a factor; 0 while sound effects are off.
        /// </summary>
        public float Volume
        {
            get
            {
                if (!SfxEnabled)
                    return 0f;
                // Without a user the setting counts as 10, the full maximum; a setting of 5 gives
                // half of SfxVolumeMax.
                int setting = BastilleGame.User == null ? 10 : BastilleGame.User.Settings.SfxVolume;
                return setting / 10f * Constants.SfxVolumeMax;
            }
        }

        public void Initialize()
        {
        }

        internal void AddLoopingSound(SoundEffectInstance instance)
        {
            // Pruning on each add keeps loops that have ended from piling up.
            LoopingSounds.RemoveAll(sound => sound.IsDisposed || sound.State == SoundState.Stopped);
            LoopingSounds.Add(instance);
        }

        public static void PauseLoopingSounds()
        {
            foreach (var sound in LoopingSounds)
                if (!sound.IsDisposed && sound.State == SoundState.Playing)
                    sound.Pause();
        }

        public static void ResumeLoopingSounds()
        {
            foreach (var sound in LoopingSounds)
                if (!sound.IsDisposed && sound.State == SoundState.Paused)
                    sound.Resume();
        }

        public static void ClearLoopingSounds()
        {
            foreach (var sound in LoopingSounds)
                if (!sound.IsDisposed)
                    sound.Stop();
            // The list is emptied even for disposed instances, which were skipped when stopping.
            LoopingSounds.Clear();
        }
    }
}
