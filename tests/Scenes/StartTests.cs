/*
 * Follows the start of the game: splash to title, the credits and back, the title's Screen Size
 * item, and the trial refusing to continue a save. Each test drives the shared game by key presses
 * and waits on SceneManager.CurrentScene.
 */
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using TelraNix.Bastille.Tests.Helpers;
using Xunit;

namespace TelraNix.Bastille.Tests.Scenes
{
    /// <summary>
    /// The start of the game as a user sees it: splash, title menu, credits, the trial.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameSession _game;

        public StartTests(GameSession game)
        {
            _game = game;
        }

        [Fact]
        public void StartGoesFromTheSplashToTheTitle()
        {
            // Also accepts the title as the current scene, since the shared game may already have
            // passed the splash.
            _game.WaitUntil(() => SceneManager.CurrentScene is TelraNix.Bastille.Scenes.SplashScreen
                                  || SceneManager.CurrentScene is TitleScreen, 300, "the splash screen");
            _game.WaitUntil(() => SceneManager.CurrentScene is TitleScreen, 600, "the title screen");
        }

        [Fact]
        public void CreditsScrollAndBackReturnsToTheTitle()
        {
            _game.OpenTitleMenuAt("Credits");
            _game.Press("Return");
            _game.WaitUntil(() => SceneManager.CurrentScene is CreditsScene, 200, "the credits");
            _game.WaitFrames(30);
            _game.Press("Escape");
            _game.WaitUntil(() => SceneManager.CurrentScene is TitleScreen, 120, "back to the title");
        }

        [Fact]
        public void ScreenSizeDrawsTheFrameSmallerAndCentredUntilPickedAgain()
        {
            var large = _game.Do(() => BastilleGame.Screen.ExpandedViewportArea);
            _game.OpenTitleMenuAt("Screen Size");
            _game.Press("Return");
            _game.WaitFrames(2);
            var small = _game.Do(() => BastilleGame.Screen.ExpandedViewportArea);

            // The small width must be the large width scaled by 993/1104 within one pixel: a large
            // width of 1104 allows 992 to 994. Both centre coordinates must stay within one pixel.
            Assert.InRange(small.Width, large.Width * 993 / 1104 - 1, large.Width * 993 / 1104 + 1);
            Assert.InRange(small.Center.X, large.Center.X - 1, large.Center.X + 1);
            Assert.InRange(small.Center.Y, large.Center.Y - 1, large.Center.Y + 1);

            // Picking Screen Size again gives back the large area exactly.
            _game.Press("Return");
            _game.WaitFrames(2);
            Assert.Equal(large, _game.Do(() => BastilleGame.Screen.ExpandedViewportArea));
        }

        [Fact]
        public void TrialRefusesContinueWhenASaveExists()
        {
            // The test only holds in trial mode.
            Assert.True(Guide.IsTrialMode);
            _game.Do(() =>
            {
                // A save of the system world is written so that Continue has something to load.
                var save = GameState.CreateNew(Bastille.LevelData.WorldDef.SystemWorldPath, WorldTypes.System);
                save.SaveGame();
            });
            _game.OpenTitleMenuAt("(Continue)");
            _game.Press("Return");
            _game.WaitFrames(120);

            // After 120 frames the title is still the scene, so Continue was refused.
            Assert.True(_game.Do(() => SceneManager.CurrentScene is TitleScreen));
        }
    }
}
