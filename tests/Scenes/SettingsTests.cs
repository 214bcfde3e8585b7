/*
 * Checks the title's settings menu and that each setting takes effect at once and survives a
 * restart. Each test changes a setting inside _game.Do, checks its effect, then calls ReadAgain to
 * save and load into a fresh Settings object, as the next start would. The game and its settings
 * file are shared by the "Game" collection, so changed values are set back in a finally block or
 * by RestoreToDefault.
 */
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.SettingsMenu;
using TelraNix.Bastille.Tests.Helpers;
using Xunit;

namespace TelraNix.Bastille.Tests.Scenes
{
    /// <summary>
    /// The settings: opened from the title, applied at once, saved and read again at the next start.
    /// </summary>
    [Collection("Game")]
    public class SettingsTests
    {
        private readonly GameSession _game;

        public SettingsTests(GameSession game)
        {
            _game = game;
        }

        private static T Field<T>(object owner, string name)
        {
            // Shorthand for GameSession.Field, which reads a private field of the owner by name.
            return GameSession.Field<T>(owner, name);
        }

        private Settings Current
        {
            get { return BastilleGame.User.Settings; }
        }

        /// <summary>
        /// The settings as the next start reads them from the settings file.
        /// </summary>
        private Settings ReadAgain()
        {
            return _game.Do(() =>
            {
                // Saving first puts the live values in the file, so the new object can only know
                // them by loading that file.
                Current.Save();
                var settings = new Settings();
                settings.Load();
                return settings;
            });
        }

        [Fact]
        public void SettingsItemOfTheTitleOpensTheSettingsMenu()
        {
            _game.OpenTitleMenuAt(MenuStrings.Settings);
            // The title's main menu viewer is kept so its focus can be checked after the settings
            // menu closes.
            var menu = _game.Do(() => Field<MenuControl>(SceneManager.TitleScreenInstance, "_mainMenuViewer"));

            _game.Press("Return");
            var settings = _game.Do(() => Field<SettingsMenuControl>(SceneManager.TitleScreenInstance, "_settingsMenu"));
            Assert.True(_game.Do(() => settings.HasFocus));

            _game.Press("Escape");
            _game.WaitFrames(5);
            // After Escape and five frames, focus is back on the title's main menu.
            Assert.True(_game.Do(() => menu.HasFocus));
        }

        [Fact]
        public void DisplayModeChangesTheWindowAndIsKept()
        {
            _game.Do(() =>
            {
                Current.ResolutionMode = ResolutionModes.Windowed;
                // The display mode changes on the next update, hence the three frames before the
                // back buffer is read.
                BastilleGame.Screen.ChangeDisplayModeNextUpdate(false);
            });
            _game.WaitFrames(3);
            try
            {
                Assert.Equal(1104, _game.Do(() => _game.Game.GraphicsDevice.PresentationParameters.BackBufferWidth));
                Assert.Equal(ResolutionModes.Windowed, ReadAgain().ResolutionMode);
            }
            finally
            {
                _game.Do(() =>
                {
                    // Sets the mode back to FullscreenExpanded, which is also the default that
                    // RestoreToDefault gives.
                    Current.ResolutionMode = ResolutionModes.FullscreenExpanded;
                    BastilleGame.Screen.ChangeDisplayModeNextUpdate(false);
                });
                _game.WaitFrames(3);
            }
        }

        [Fact]
        public void KeysAreRemappedByTheRulesAndKept()
        {
            var controller = BastilleGame.PlayerOneController;
            try
            {
                // Enter and Escape are refused for Jump, which keeps its default Z.
                Assert.False(_game.Do(() => controller.TrySetMappedKey(PlayerActions.Jump, Keys.Enter)));
                Assert.False(_game.Do(() => controller.TrySetMappedKey(PlayerActions.Jump, Keys.Escape)));
                Assert.Equal(Keys.Z, _game.Do(() => controller.GetKeyMappedToAction(PlayerActions.Jump)));

                Assert.True(_game.Do(() => controller.TrySetMappedKey(PlayerActions.Jump, Keys.X)));
                // Once X is given to Jump, Dash no longer holds X.
                Assert.NotEqual(Keys.X, _game.Do(() => controller.GetKeyMappedToAction(PlayerActions.Dash)));

                // ReadAgain saves the X binding. Resetting the controller to defaults and then
                // loading Current must bring X back, so loading reapplies key bindings to the
                // controller.
                ReadAgain();
                _game.Do(() => controller.RestoreKeyBindingsToDefault());
                _game.Do(() => Current.Load());
                Assert.Equal(Keys.X, _game.Do(() => controller.GetKeyMappedToAction(PlayerActions.Jump)));
            }
            finally
            {
                _game.Do(() =>
                {
                    // Default bindings are saved so later tests and the next start see Z on Jump
                    // again.
                    controller.RestoreKeyBindingsToDefault();
                    Current.Save();
                });
            }
        }

        [Fact]
        public void VolumesApplyAtOnceAndAreKept()
        {
            _game.Do(() => Current.MusicVolume = 3);
            _game.WaitFrames(2);
            try
            {
                // A music volume of 3 sets MediaPlayer to 0.3 of MusicVolumeMax, compared to three
                // decimal places; so 7, the value set back, gives 0.7 of it.
                Assert.Equal(0.3f * Constants.MusicVolumeMax, _game.Do(() => MediaPlayer.Volume), 3);
                Assert.Equal(3, ReadAgain().MusicVolume);
            }
            finally
            {
                _game.Do(() => Current.MusicVolume = 7);
            }
        }

        [Fact]
        public void CpuOverloadModeIsKept()
        {
            _game.Do(() => Current.CpuOverloadMode = CpuOverloadModes.Slowdown);
            try
            {
                Assert.Equal(CpuOverloadModes.Slowdown, ReadAgain().CpuOverloadMode);
            }
            finally
            {
                _game.Do(() =>
                {
                    // SkipFrames is set back and saved.
                    Current.CpuOverloadMode = CpuOverloadModes.SkipFrames;
                    Current.Save();
                });
            }
        }

        [Fact]
        public void FrenchGivesFrenchMenusAndIsKept()
        {
            try
            {
                _game.Do(() =>
                {
                    Current.Language = "fr";
                    // SetLanguage swaps the text of MenuStrings, so the Settings item reads in
                    // French at once.
                    BastilleGame.SetLanguage(Current.Language);
                });
                Assert.Equal("Réglages", _game.Do(() => MenuStrings.Settings));
                Assert.Equal("fr", ReadAgain().Language);
            }
            finally
            {
                _game.Do(() =>
                {
                    Current.Language = "en-us";
                    BastilleGame.SetLanguage(Current.Language);
                    Current.Save();
                });
            }
        }

        [Fact]
        public void RestoreToDefaultPutsBackTheDefaults()
        {
            _game.Do(() =>
            {
                Current.SfxVolume = 2;
                Current.ResolutionMode = ResolutionModes.WindowedReduced;
                // RestoreToDefault runs after the two changes, so both must come back: SfxVolume
                // 10 and FullscreenExpanded.
                Current.RestoreToDefault();
            });

            var settings = ReadAgain();
            Assert.Equal(10, settings.SfxVolume);
            Assert.Equal(ResolutionModes.FullscreenExpanded, settings.ResolutionMode);
        }
    }
}
