using System.IO;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Action;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.Editor;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Tests.Helpers;
using Xunit;

namespace TelraNix.Bastille.Tests.Scenes
{
    /// <summary>
    /// The world editor as a level designer uses it from the title, by keys.
    /// </summary>
    [Collection("Game")]
    public class EditorTests
    {
        private readonly GameSession _game;

        public EditorTests(GameSession game)
        {
            _game = game;
        }

        private WorldEditor Editor
        {
            get { return SceneManager.WorldEditorInstance; }
        }

        private RoomEditor RoomEditor
        {
            get { return GameSession.Field<RoomEditor>(Editor, "_roomEditor"); }
        }

        /// <summary>
        /// Title, Editor, with no world of the user's yet: a new world opens on its first room.
        /// </summary>
        private void OpenNewWorld()
        {
            _game.Do(() => BastilleGame.User.Settings.SaveDefaultEditorFilename(null));
            _game.OpenTitleMenuAt("Editor");
            _game.Press("Return");
            _game.WaitUntil(() => SceneManager.CurrentScene is WorldEditor && RoomEditor.HasExclusiveFocus, 240, "the room editor");
            _game.WaitFrames(5);
        }

        private void ChooseFromEditorMenu(string item)
        {
            _game.Press("Escape");
            var menu = _game.Do(() => GameSession.Field<MenuControl>(Editor, "_mainMenu"));
            _game.MoveMenuCursorTo(menu, item);
            _game.Press("Return");
        }

        [Fact]
        public void EditorOpensANewWorldOnItsFirstRoom()
        {
            OpenNewWorld();

            Assert.False(_game.Do(() => Editor.MyWorld.HasFilename));
            Assert.Equal(1, _game.Do(() => Editor.MyWorld.TotalRoomsInWorld));
            Assert.Equal(ThingTypes.Wall, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, 0, 13).ThingType));
        }

        [Fact]
        public void RoomEditorPaintsTheThingAtTheCursor()
        {
            OpenNewWorld();
            _game.Press("Right");
            _game.Press("Right");
            _game.Press("Down");
            var cursor = _game.Do(() => GameSession.Field<Cursor>(RoomEditor, "Cursor").Position);

            _game.Press("z");

            Assert.Equal(ThingTypes.Wall, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, cursor.X, cursor.Y).ThingType));
        }

        [Fact]
        public void SavedWorldIsReopenedByTheEditor()
        {
            OpenNewWorld();
            _game.Do(() => Editor.MyWorld.Title = "Saved By Test");
            ChooseFromEditorMenu("Save world");

            string file = Path.Combine(WorldEditor.CustomWorldsFolder, "Saved By Test" + Constants.WorldFilenameSuffix);
            Assert.True(File.Exists(file));
            Assert.Equal(file, _game.Do(() => BastilleGame.User.Settings.DefaultEditorFilename));

            ChooseFromEditorMenu("Quit to title");
            _game.OpenTitleMenuAt("Editor");
            _game.Press("Return");
            _game.WaitUntil(() => SceneManager.CurrentScene is WorldEditor, 240, "the editor");
            Assert.Equal("Saved By Test", _game.Do(() => Editor.MyWorld.Title));
            File.Delete(file);
        }

        [Fact]
        public void TestRoomPlaysTheRoomAndComesBackToTheEditor()
        {
            OpenNewWorld();
            _game.Do(() =>
            {
                RoomEditor.MyRoom.StartPosition = new Point(3, 12);
                RoomEditor.MyRoom.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.RoomExit), 5, 12);
            });

            ChooseFromEditorMenu("Test room");
            var scene = SceneManager.ActionSceneInstance;
            _game.WaitUntil(() => SceneManager.CurrentScene is ActionScene && GameSession.Field<object>(scene, "_state").ToString() == "Action",
                            600, "playing the room");
            Assert.Equal(ActionSceneModes.HostedByEditor, _game.Do(() => scene._currentMode));
            _game.WaitFrames(10);

            _game.KeyDown("Right");
            _game.WaitFrames(30);
            _game.KeyDown("Up");
            _game.WaitUntil(() => SceneManager.CurrentScene is WorldEditor, 300, "back in the editor");
            _game.KeyUp("Up");
            _game.KeyUp("Right");
        }

        [Fact]
        public void ShareLevelGivesTheRoomCodeOfTheRoom()
        {
            OpenNewWorld();
            _game.Do(() => RoomEditor.MyRoom.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.PickupGem), 7, 9));

            ChooseFromEditorMenu("Share level");

            string code = File.ReadAllText(BastilleGame.MyApplicationFolder + "SharedRoom.txt");
            var shared = RoomDef.FromBase64(code);
            Assert.Equal(ThingTypes.PickupGem, shared.GetThing(RoomLayers.Main, 7, 9).ThingType);
            Assert.Equal(ThingTypes.Wall, shared.GetThing(RoomLayers.Main, 0, 0).ThingType);
        }
    }
}
