using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace TelraNix.Bastille.Audio
{
    /// <summary>
    /// Plays the game's songs at the settings' music volume and fades them out.
    /// </summary>
    public class CustomSongPlayer : IGameComponent, IUpdateable
    {
        public static readonly CustomSongPlayer Instance = new CustomSongPlayer();

        private Song _currentSong;
        private int _fadeTimer;

        private CustomSongPlayer()
        {
            Enabled = true;
        }

        public event EventHandler<EventArgs> EnabledChanged;
        public event EventHandler<EventArgs> UpdateOrderChanged;

        public bool Enabled { get; set; }

        public int UpdateOrder
        {
            get { return 0; }
        }

        /// <summary>
        /// The settings' music volume (0-10) as a MediaPlayer volume.
        /// </summary>
        public float Volume
        {
            get
            {
                // With no user the setting counts as 10. Setting 10 gives MusicVolumeMax and
                // setting 5 gives half of it.
                int setting = BastilleGame.User == null ? 10 : BastilleGame.User.Settings.MusicVolume;
                return setting / 10f * Constants.MusicVolumeMax;
            }
        }

        /// <summary>
        /// Becomes the player the songs play through and loads them.
        /// </summary>
        public void Initialize()
        {
            Music.MusicPlayer = this;
            Music.LoadContent(BastilleGame.Instance);
        }

        /// <summary>
        /// Applies the music volume once the settings are read.
        /// </summary>
        public void Start()
        {
            _fadeTimer = 0;
            MediaPlayer.Volume = Volume;
        }

        /// <summary>
        /// Plays a song from its start unless it is already playing; null leaves a fade to finish.
        /// </summary>
        public void PlaySong(Song song, bool repeat)
        {
            if (song == null)
                return;
            // If the same song is playing and not fading, it keeps running instead of restarting.
            // A fading song is restarted from its start at full volume.
            if (song == _currentSong && _fadeTimer == 0 && MediaPlayer.State == MediaState.Playing)
                return;

            _currentSong = song;
            _fadeTimer = 0;
            MediaPlayer.IsRepeating = repeat;
            MediaPlayer.Volume = Volume;
            MediaPlayer.Play(song);
        }

        public void FadeMusicOut()
        {
            // A running fade is not restarted, and nothing happens until a song has been played.
            if (_currentSong != null && _fadeTimer == 0)
                _fadeTimer = Constants.MusicFadeTime;
        }

        /// <summary>
        /// Keeps the volume at the settings' (so a change applies at once) or runs a fade.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (_fadeTimer <= 0)
            {
                MediaPlayer.Volume = Volume;
                return;
            }

            // At 0 the song stops and is forgotten, so playing it again restarts it. Until then
            // the volume falls linearly; for example, half the fade time left gives half the
            // volume.
            if (--_fadeTimer == 0)
            {
                MediaPlayer.Stop();
                _currentSong = null;
            }
            else
                MediaPlayer.Volume = Volume * _fadeTimer / Constants.MusicFadeTime;
        }
    }
}
