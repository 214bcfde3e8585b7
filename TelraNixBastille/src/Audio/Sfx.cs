using Microsoft.Xna.Framework.Audio;

namespace TelraNix.Bastille.Audio
{
    /// <summary>
    /// One of the game's sounds, with its own base volume; looped sounds play until stopped.
    /// </summary>
    public class Sfx
    {
        /// <summary>
        /// While this is null, sounds play at their base volume and loops are not tracked.
        /// </summary>
        public static SoundPlayer SoundPlayer;

        private readonly SoundEffect _effect;
        private readonly float _volume;
        private readonly bool _looped;

        public Sfx(SoundEffect effect, float volume)
            : this(effect, volume, false)
        {
        }

        public Sfx(SoundEffect effect, float volume, bool looped)
        {
            _effect = effect;
            _volume = volume;
            _looped = looped;
        }

        /// <summary>
        /// Starts the sound at the player's volume and gives the playing instance.
        /// </summary>
        public SoundEffectInstance Play()
        {
            var instance = _effect.CreateInstance();
            instance.IsLooped = _looped;
            // This is the base volume times the master factor: 0.8 at factor 0.5 plays at 0.4, and
            // factor 0 (effects off) plays silent.
            instance.Volume = SoundPlayer == null ? _volume : _volume * SoundPlayer.Volume;
            instance.Play();
            // Only looped instances are tracked, so pause, resume and clear reach them.
            if (_looped && SoundPlayer != null)
                SoundPlayer.AddLoopingSound(instance);
            return instance;
        }
    }
}
