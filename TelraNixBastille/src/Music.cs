/*
 * Keeps one lazily created instance that maps each Songs value to a loaded XNA Song and plays
 * songs through a shared CustomSongPlayer. LoadContent fills the map at startup, and Play looks
 * songs up through the private indexer. DebugSettings.MusicEnabled gates both loading and
 * playback. MusicPlayer is a public static field that must be assigned before Play runs with music
 * enabled.
 */
using System.Collections.Generic;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.Audio;
using Microsoft.Xna.Framework.Media;

namespace TelraNix.Bastille {
    /// <summary>
    /// Contains references to all songs in the game.
    /// </summary>
    class Music {
        /// <summary>
        /// Fades out current song and starts a new one.
        /// </summary>
        /// <param name="song">The song to play.</param>
        public static void Play(Songs song) {
            // Silence fades out the current song, and the indexer returns null for it.
            if(song == Songs.Silence) {
                MusicPlayer.FadeMusicOut();
            }

            if(DebugSettings.MusicEnabled) {
                MusicPlayer.PlaySong(Instance[song], true);
            }
        }

        /// <summary>
        /// Gets a song instance.
        /// </summary>
        private Song this[Songs song] {
            get {
                // Silence and disabled music both give null. Any other value that LoadContent did
                // not add makes the dictionary throw KeyNotFoundException.
                if(song == Songs.Silence) {
                    return null;
                }
                if(DebugSettings.MusicEnabled) {
                    return _musicCollection[song];
                }
                return null;
            }
        }

        private Music() {
            _musicCollection = new Dictionary<Songs, Song>();
        }

        /// <summary>
        /// Loads resource collection to music dictionary.
        /// </summary>
        public static void LoadContent(IContentService contentService) {
            // With music disabled the map stays empty, which matches the indexer never reading it
            // in that case.
            if(!DebugSettings.MusicEnabled) return;

            // --- Special songs ---
            Instance._musicCollection.Add(Songs.Royalty, contentService.Content.Load<Song>("Audio/Music/HubRoyalty_Master"));
            // Dictionary.Add throws on a repeated key, so LoadContent must run only once per
            // process.
            Instance._musicCollection.Add(Songs.DistantCalling, contentService.Content.Load<Song>("Audio/Music/Title_Distant_Master"));
            Instance._musicCollection.Add(Songs.Entryway, contentService.Content.Load<Song>("Audio/Music/BGM_Entryway_Master"));
            Instance._musicCollection.Add(Songs.Machinery, contentService.Content.Load<Song>("Audio/Music/BGM_Machine_Master"));
            Instance._musicCollection.Add(Songs.SlumberingSheep, contentService.Content.Load<Song>("Audio/Music/Interlude_SlumberingSheep"));
            Instance._musicCollection.Add(Songs.NewSurroundings, contentService.Content.Load<Song>("Audio/Music/BGM_NewSurroundings"));
            Instance._musicCollection.Add(Songs.WishesAndTruth, contentService.Content.Load<Song>("Audio/Music/Walkaround_Master"));
            Instance._musicCollection.Add(Songs.SecretGears, contentService.Content.Load<Song>("Audio/Music/SecretGears_Master"));
            Instance._musicCollection.Add(Songs.Credits, contentService.Content.Load<Song>("Audio/Music/Credits_Master"));
        }

        public static Music Instance {
            // The instance is created on the first access from either Play or LoadContent.
            get { return _instance ?? (_instance = new Music()); }
        }
        private static Music _instance;
        public static CustomSongPlayer MusicPlayer;
        private Dictionary<Songs, Song> _musicCollection;
    }
}
