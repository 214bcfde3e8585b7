/*
 * Plays the built-in campaign through the one game shared by the "Game" collection, which xUnit
 * runs one test at a time. Most tests clear the saves, open the title menu, start a new game and
 * then move through the intro, the hub and the stages, by pressing keys or by calling scene
 * methods inside Do on the game's thread. What keys cannot show, such as the scene's state name,
 * location, player and menus, is read through private fields by reflection, also inside Do so it
 * is read between frames. Waits are counted in frames, with WaitUntil giving each step a limit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using System.Reflection;
using TelraNix.Bastille.Action;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Dynamics;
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
        /// <summary>
        /// The game and its scenes carry over from test to test, so each test first brings the game
        /// to a known scene.
        /// </summary>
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
            return GameSession.Field<T>(owner, name);
        }

        private void StartNewGame()
        {
            // Removes every save left by earlier tests, so the save checks below read only what
            // this run writes.
            foreach (var file in Directory.GetFiles(GameState.SaveFilePath, "*.save"))
                File.Delete(file);
            _game.OpenTitleMenuAt("New Game");
            _game.Press("Return");
            _game.WaitUntil(() => SceneManager.CurrentScene is ActionScene, 240, "the action scene");
        }

        private void WaitForRoom(RegionTypes region)
        {
            // The region and the scene's state, read by name through ToString, must both match;
            // 1500 frames leave room for transitions, and the 10 frames after let the room run
            // before keys are sent.
            _game.WaitUntil(() => Scene.CurrentRegionType == region && Field<object>(Scene, "_state").ToString() == "Action",
                            1500, "playing in " + region);
            _game.WaitFrames(10);
        }

        /// <summary>
        /// Holds Right and Up, as a player walks to the hub's next door and goes in.
        /// </summary>
        private void WalkThroughTheDoorTo(RegionTypes region)
        {
            // Right goes down before Up and comes up after it, and both stay held until the region
            // is reached, so the walk needs no frame count of its own.
            _game.KeyDown("Right");
            _game.KeyDown("Up");
            WaitForRoom(region);
            _game.KeyUp("Up");
            _game.KeyUp("Right");
        }

        private void SkipIntroText()
        {
            // Two Return presses, after a 30-frame wait and 10 frames apart, move past the intro
            // text; the callers then wait for play to start.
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
            // A new game runs in the system world and begins by showing the intro text.
            Assert.Equal("ShowingIntroText", _game.Do(() => Field<object>(Scene, "_state").ToString()));

            SkipIntroText();
            WaitForRoom(RegionTypes.Intro);
            Assert.Equal(0, _game.Do(() => Field<WorldLocation>(Scene, "_currentLocation").RegionPosition));

            // The next room is entered by code; once position 1 is reached, the save on disk is
            // loaded afresh and must already hold progress 1 for Intro, so moving on saves.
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

            // Holding Right and Up in the first room must walk the player through its exit within
            // 900 frames.
            _game.KeyDown("Right");
            _game.KeyDown("Up");
            _game.WaitUntil(() => Field<WorldLocation>(Scene, "_currentLocation").RegionPosition == 1, 900, "the next room");
            _game.KeyUp("Up");
            _game.KeyUp("Right");

            // The second intro room is left by code, which must lead to the hub; its next door
            // must lead to Stage1.
            _game.Do(() => Scene.GoToNextRoom());
            WaitForRoom(RegionTypes.MainHub);
            WalkThroughTheDoorTo(RegionTypes.Stage1);
        }

        [Fact]
        public void PauseMenuQuitsToTheTitle()
        {
            StartNewGame();
            SkipIntroText();
            WaitForRoom(RegionTypes.Intro);

            // Escape must give the pause menu focus; Up then Return has to pick the item that
            // quits to the title.
            _game.Press("Escape");
            Assert.True(_game.Do(() => Field<PauseMenu>(Scene, "_pauseMenu").HasFocus));
            _game.Press("Up");
            _game.Press("Return");

            _game.WaitUntil(() => SceneManager.CurrentScene is TitleScreen, 300, "back to the title");
        }

        [Fact]
        public void PauseMenuInAStageRestartsTheRoomSavesAndGoesBackToTheHub()
        {
            StartNewGame();
            SkipIntroText();
            WaitForRoom(RegionTypes.Intro);
            _game.Do(() => Scene.GoToNextRoom());
            _game.WaitUntil(() => Field<WorldLocation>(Scene, "_currentLocation").RegionPosition == 1, 300, "the second room");
            _game.Do(() => Scene.GoToNextRoom());
            WaitForRoom(RegionTypes.MainHub);
            WalkThroughTheDoorTo(RegionTypes.Stage1);
            // The player walks right for 40 frames and must gain more than 16 pixels, so that a
            // restart back to at most the start x shows.
            int startX = _game.Do(() => Field<Goat>(Scene, "_player").Body.XScreenPixels);
            _game.KeyDown("Right");
            _game.WaitFrames(40);
            _game.KeyUp("Right");
            Assert.True(_game.Do(() => Field<Goat>(Scene, "_player").Body.XScreenPixels) > startX + 16);

            // The pause menu is fetched once and reused for the three choices below.
            var pause = _game.Do(() => Field<PauseMenu>(Scene, "_pauseMenu"));
            _game.Press("Escape");
            _game.MoveMenuCursorTo(Field<Controls.MenuControl>(pause, "MenuControl"), "Restart room ([)");
            _game.Press("Return");
            WaitForRoom(RegionTypes.Stage1);
            Assert.True(_game.Do(() => Field<Goat>(Scene, "_player").Body.XScreenPixels) <= startX);

            // The save is deleted first, so its existence 10 frames after Save Game shows the menu
            // wrote it.
            string saveFile = _game.Do(() => Scene.GameState.Filename);
            File.Delete(saveFile);
            _game.Press("Escape");
            _game.MoveMenuCursorTo(Field<Controls.MenuControl>(pause, "MenuControl"), "Save Game");
            _game.Press("Return");
            _game.WaitFrames(10);
            Assert.True(File.Exists(saveFile));

            _game.Press("Escape");
            _game.MoveMenuCursorTo(Field<Controls.MenuControl>(pause, "MenuControl"), "Back to The Gathering Place");
            _game.Press("Return");
            WaitForRoom(RegionTypes.MainHub);
        }

        [Fact]
        public void BeatingTheFinalStageShowsTheCreditsThenTheStatisticsThenTheStart()
        {
            StartNewGame();
            SkipIntroText();
            WaitForRoom(RegionTypes.Intro);
            // Intro and Stage1 are marked complete in the live state and the world is set again as
            // a full campaign, so the hub is entered with those regions done and the final stage's
            // door can be walked into.
            _game.Do(() =>
            {
                var state = Scene.GameState;
                state.SetRegionComplete(RegionTypes.Intro);
                state.SetRegionComplete(RegionTypes.Stage1);
                Scene.SetWorld(state.MyWorld, state, ActionSceneModes.FullCampaign);
            });
            WaitForRoom(RegionTypes.MainHub);

            WalkThroughTheDoorTo(RegionTypes.FinalStage);

            // Leaving the final stage's room must start the credits; Escape ends them into the
            // statistics, and Return after 30 frames leads back to the splash screen.
            _game.Do(() => Scene.GoToNextRoom());
            _game.WaitUntil(() => SceneManager.CurrentScene is CreditsScene, 600, "the credits");
            _game.Press("Escape");
            _game.WaitUntil(() => SceneManager.CurrentScene is PlayStatisticsScene, 120, "the play statistics");
            _game.WaitFrames(30);
            _game.Press("Return");
            _game.WaitUntil(() => SceneManager.CurrentScene is TelraNix.Bastille.Scenes.SplashScreen, 600, "back to the start");
        }

        [Fact]
        public void ContinueOfTheFullGameResumesTheLastSave()
        {
            StartNewGame();
            SkipIntroText();
            WaitForRoom(RegionTypes.Intro);
            _game.Do(() => Scene.GoToNextRoom());
            _game.WaitUntil(() => Field<WorldLocation>(Scene, "_currentLocation").RegionPosition == 1, 300, "the second room");
            string save = _game.Do(() => Scene.GameState.Filename);

            // Trial simulation is global to the process, so it is switched off only for Continue
            // and switched on again in finally whatever happens.
            Guide.SimulateTrialMode = false;
            try
            {
                _game.OpenTitleMenuAt("Continue");
                _game.Press("Return");
                WaitForRoom(RegionTypes.Intro);

                // A save whose world cannot be read is given up, not tried again every frame.
                string lostSave = _game.Do(() =>
                {
                    // The save names a custom world that is never written, in the test data
                    // folder; starting from it returns true at once, and three frames later the
                    // pending custom save must be empty.
                    var state = GameState.CreateNew("Lost World" + Constants.WorldFilenameSuffix, WorldTypes.Custom);
                    state.SaveGame();
                    return state.Filename;
                });
                Assert.True(_game.Do(() => _game.Game.StartFromSavedGame(Path.Combine(GameSession.DataFolder, "Lost World" + Constants.WorldFilenameSuffix), lostSave)));
                _game.WaitFrames(3);
                File.Delete(lostSave);
                Assert.Null(_game.Do(() => Field<string[]>(_game.Game, "CustomSaveToLoad")));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }

            // After that failed start the scene must still be in the continued save at position 1
            // of Intro.
            Assert.Equal(save, _game.Do(() => Scene.GameState.Filename));
            Assert.Equal(1, _game.Do(() => Field<WorldLocation>(Scene, "_currentLocation").RegionPosition));
        }

        [Fact]
        public void RoomCodePlaysTheRoomAloneThenOffersItsStatsMenu()
        {
            // The player starts two tiles left of the exit, so a short walk ends the room.
            var room = RoomDef.BuildEnclosedRoom();
            room.StartPosition = new Point(3, 12);
            room.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.RoomExit), 5, 12);
            string code = room.ToBase64();

            _game.OpenTitleMenuAt("New Game");
            // From the title the room code is started by code, not through the menu, and must play
            // in the single-room mode.
            _game.Do(() => BastilleGame.Instance.StartInCustomLevel(code));
            _game.WaitUntil(() => SceneManager.CurrentScene is ActionScene && Field<object>(Scene, "_state").ToString() == "Action",
                            600, "playing the room");
            Assert.Equal(ActionSceneModes.SingleRoomWithEditor, _game.Do(() => Scene._currentMode));

            // Thirty frames of Right and ten of Up reach the exit; the stats menu then has 120
            // frames to take focus, and its back item must return to the title.
            _game.KeyDown("Right");
            _game.WaitFrames(30);
            _game.KeyDown("Up");
            _game.WaitFrames(10);
            _game.KeyUp("Up");
            _game.KeyUp("Right");
            var stats = _game.Do(() => Field<SingleRoomStatsMenu>(Scene, "_singleRoomStats"));
            _game.WaitUntil(() => stats.HasFocus, 120, "the stats menu");

            var menu = _game.Do(() => Field<Controls.MenuControl>(stats, "_menuControl"));
            _game.MoveMenuCursorTo(menu, "Back to title");
            _game.Press("Return");
            _game.WaitUntil(() => SceneManager.CurrentScene is TitleScreen, 300, "back to the title");
        }
    }
}
