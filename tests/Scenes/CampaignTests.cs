using System;
using System.IO;
using System.Reflection;
using TelraNix.Bastille.Action;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Tests.Helpers;
using Xunit;

namespace TelraNix.Bastille.Tests.Scenes
{
    /// <summary>
    /// Playing the game's own world from the title, as a user does with the keys.
    /// </summary>
    [Collection("Game")]
    public class CampaignTests
    {
        private readonly GameSession _game;

        public CampaignTests(GameSession game)
        {
            _game = game;
        }

        private ActionScene Scene
        {
            get { return SceneManager.ActionSceneInstance; }
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Back to the title with its menu open and the cursor on New Game.
        /// </summary>
        private void OpenTitleMenu()
        {
            _game.Do(() => SceneManager.EnterScene(GameScenes.TitleScreen));
            _game.WaitUntil(() => SceneManager.CurrentScene is TitleScreen, 120, "the title screen");
            _game.WaitFrames(70);
            if (!_game.Do(() => Field<bool>(SceneManager.TitleScreenInstance, "_startPressed")))
            {
                _game.Press("Return");
                _game.WaitFrames(10);
            }
            var menu = _game.Do(() => Field<Controls.MenuControl>(SceneManager.TitleScreenInstance, "_mainMenuViewer"));
            while (_game.Do(() => menu.CurrentMenuItem.Text) != "New Game")
                _game.Press("Up");
        }

        private void StartNewGame()
        {
            foreach (var file in Directory.GetFiles(GameState.SaveFilePath, "*.save"))
                File.Delete(file);
            OpenTitleMenu();
            _game.Press("Return");
            _game.WaitUntil(() => SceneManager.CurrentScene is ActionScene, 240, "the action scene");
        }

        private void WaitForRoom(RegionTypes region)
        {
            _game.WaitUntil(() => Scene.CurrentRegionType == region && Field<object>(Scene, "_state").ToString() == "Action",
                            900, "playing in " + region);
        }

        private void SkipIntroText()
        {
            _game.WaitFrames(30);
            _game.Press("Return");
            _game.WaitFrames(10);
            _game.Press("Return");
        }

        [Fact]
        public void NewGameShowsTheIntroThenTheFirstRoomAndSavesAfterIt()
        {
            StartNewGame();
            Assert.True(_game.Do(() => Scene.GameState.MyWorld.IsSystemWorld));
            Assert.Equal("ShowingIntroText", _game.Do(() => Field<object>(Scene, "_state").ToString()));

            SkipIntroText();
            WaitForRoom(RegionTypes.Intro);
            Assert.Equal(0, _game.Do(() => Field<WorldLocation>(Scene, "_currentLocation").RegionPosition));

            _game.Do(() => Scene.GoToNextRoom());
            _game.WaitUntil(() => Field<WorldLocation>(Scene, "_currentLocation").RegionPosition == 1, 300, "the second room");
            Assert.Equal(1, _game.Do(() => GameState.Load(Scene.GameState.Filename).GetRegionProgress(RegionTypes.Intro)));
        }

        [Fact]
        public void RoomExitLeadsToTheNextRoomAndTheHubDoorsToTheStages()
        {
            StartNewGame();
            SkipIntroText();
            WaitForRoom(RegionTypes.Intro);

            _game.KeyDown("Right");
            _game.WaitFrames(370);
            _game.KeyDown("Up");
            _game.WaitFrames(10);
            _game.KeyUp("Up");
            _game.KeyUp("Right");
            _game.WaitUntil(() => Field<WorldLocation>(Scene, "_currentLocation").RegionPosition == 1, 300, "the next room");

            _game.Do(() => Scene.GoToNextRoom());
            WaitForRoom(RegionTypes.MainHub);
            _game.KeyDown("Right");
            _game.WaitFrames(110);
            _game.KeyUp("Right");
            _game.KeyDown("Up");
            WaitForRoom(RegionTypes.Stage1);
            _game.KeyUp("Up");
        }

        [Fact]
        public void PauseMenuQuitsToTheTitle()
        {
            StartNewGame();
            SkipIntroText();
            WaitForRoom(RegionTypes.Intro);

            _game.Press("Escape");
            Assert.True(_game.Do(() => Field<PauseMenu>(Scene, "_pauseMenu").HasFocus));
            _game.Press("Up");
            _game.Press("Return");

            _game.WaitUntil(() => SceneManager.CurrentScene is TitleScreen, 300, "back to the title");
        }
    }
}
