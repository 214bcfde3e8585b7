/*
 * Drives the running game by key presses to check the world editor. Each test reaches the editor
 * from the title, acts by keys or by direct edits inside _game.Do, then reads the editor's state
 * back. Private editor parts are reached by field name through GameSession.Field, so renaming such
 * a field breaks these tests only when they run. The game is shared by the whole "Game"
 * collection, so the editor instance and its cursors carry over from test to test. For that reason
 * OpenNewWorld clears the default filename and warps the cursors first, and tests that write world
 * files delete them afterwards.
 */
using System.IO;
using System.Linq;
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
        /// <summary>
        /// The session given through the "Game" xUnit collection; every test here drives the same
        /// running game through it.
        /// </summary>
        private readonly GameSession _game;

        public EditorTests(GameSession game)
        {
            _game = game;
        }

        /// <summary>
        /// Read afresh from SceneManager on each use, so it always names the editor instance the
        /// game currently holds.
        /// </summary>
        private WorldEditor Editor
        {
            get { return SceneManager.WorldEditorInstance; }
        }

        private RoomEditor RoomEditor
        {
            // Reached through the editor's private "_roomEditor" field.
            get { return GameSession.Field<RoomEditor>(Editor, "_roomEditor"); }
        }

        /// <summary>
        /// Title, Editor, with no world of the user's yet: a new world opens on its first room. The
        /// editor keeps its cursors from world to world; a test starts them top left.
        /// </summary>
        private void OpenNewWorld()
        {
            _game.Do(() =>
            {
                // With no default filename, the title's Editor item opens a new world rather than
                // the last saved file, as SavedWorldIsReopenedByTheEditor shows the reverse.
                BastilleGame.User.Settings.SaveDefaultEditorFilename(null);
                var layout = StageLayout;
                // The two warps run only when the stage layout field is already set.
                if (layout != null)
                {
                    // Both the stage layout cursor and the thing selector cursor go back to (0,0),
                    // so the counted key presses in later tests, such as ten presses of "d" to
                    // reach RoomExit, start from the same place.
                    GameSession.Field<Cursor>(layout, "_cursor").WarpTo(Point.Zero);
                    GameSession.Field<Cursor>(GameSession.Field<ThingSelector>(RoomEditor, "ThingSelector"), "_cursor").WarpTo(Point.Zero);
                }
            });
            _game.OpenTitleMenuAt("Editor");
            _game.Press("Return");
            // Waits, up to a limit of 240, until the editor is the current scene and the room
            // editor holds exclusive focus; the text names what never arrived if the wait fails.
            _game.WaitUntil(() => SceneManager.CurrentScene is WorldEditor && RoomEditor.HasExclusiveFocus, 240, "the room editor");
            // Five more frames pass before the test's first key press.
            _game.WaitFrames(5);
        }

        private StageLayoutControl StageLayout
        {
            get { return GameSession.Field<StageLayoutControl>(Editor, "_stageLayout"); }
        }

        private Point RoomCursor
        {
            // Read inside Do so the position comes from the game as it stands between frames.
            get { return _game.Do(() => GameSession.Field<Cursor>(RoomEditor, "Cursor").Position); }
        }

        private void ChooseFromEditorMenu(string item)
        {
            // Escape brings up the editor's main menu; the menu cursor is then moved to the item
            // by its text and Return picks it.
            _game.Press("Escape");
            var menu = _game.Do(() => GameSession.Field<MenuControl>(Editor, "_mainMenu"));
            _game.MoveMenuCursorTo(menu, item);
            _game.Press("Return");
        }

        /// <summary>
        /// In the open text entry: takes back what it holds, types the text and presses Enter.
        /// </summary>
        private void ReplaceText(string text)
        {
            var entry = _game.Do(() => GameSession.Field<KeyboardTextEntry>(Editor, "_textEntry"));
            _game.WaitUntil(() => entry.HasExclusiveFocus, 60, "the text entry");
            // The entry may already hold text, such as the current title. Its length sets how many
            // BackSpaces empty it: for text of 7 characters, seven BackSpaces, then the new text
            // and Return.
            int length = _game.Do(() => GameSession.Field<System.Text.StringBuilder>(entry, "_text").Length);
            for (int i = 0; i < length; i++)
                _game.Press("BackSpace");
            _game.Type(text);
            _game.Press("Return");
        }

        /// <summary>
        /// Tab from the room editor to the stage layout; the world has a second room in the Intro
        /// when asked.
        /// </summary>
        private void OpenStageLayout(bool withSecondRoom)
        {
            OpenNewWorld();
            if (withSecondRoom)
                _game.Do(() => Editor.MyWorld.AddRoom(RoomDef.BuildEnclosedRoom(), RegionTypes.Intro, 1));
            // Tab moves focus from the room editor to the stage layout.
            _game.Press("Tab");
            _game.WaitUntil(() => StageLayout.HasExclusiveFocus, 60, "the stage layout");
        }

        private RegionDef Intro
        {
            get { return Editor.MyWorld.GetRegion(RegionTypes.Intro); }
        }

        [Fact]
        public void EditorOpensANewWorldOnItsFirstRoom()
        {
            OpenNewWorld();

            // A new world has no filename until it is saved.
            Assert.False(_game.Do(() => Editor.MyWorld.HasFilename));
            Assert.Equal(1, _game.Do(() => Editor.MyWorld.TotalRoomsInWorld));
            // Cell (0, 13) of the main layer is a wall in a new room; later tests check this cell
            // to tell whether the room was replaced.
            Assert.Equal(ThingTypes.Wall, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, 0, 13).ThingType));
        }

        [Fact]
        public void RoomEditorPaintsTheThingAtTheCursor()
        {
            OpenNewWorld();
            // From the warped top-left start, two Rights and a Down move the cursor. Its position
            // is read before "z" paints the selected thing there, which with the selector at its
            // start is a wall.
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
            // Save world names the file after the title: CustomWorldsFolder, then "Saved By Test",
            // then WorldFilenameSuffix. It also records that path as the default editor file.
            ChooseFromEditorMenu("Save world");

            string file = Path.Combine(WorldEditor.CustomWorldsFolder, "Saved By Test" + Constants.WorldFilenameSuffix);
            Assert.True(File.Exists(file));
            Assert.Equal(file, _game.Do(() => BastilleGame.User.Settings.DefaultEditorFilename));

            ChooseFromEditorMenu("Quit to title");
            // Reopening the editor from the title loads the default file, so the saved title comes
            // back.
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
                // The start is at (3, 12) and an exit at (5, 12), two cells to the right on the
                // same row.
                RoomEditor.MyRoom.StartPosition = new Point(3, 12);
                RoomEditor.MyRoom.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.RoomExit), 5, 12);
            });

            ChooseFromEditorMenu("Test room");
            var scene = SceneManager.ActionSceneInstance;
            // The action scene's private "_state" is compared by its text; waits up to a limit of
            // 600 for "Action".
            _game.WaitUntil(() => SceneManager.CurrentScene is ActionScene && GameSession.Field<object>(scene, "_state").ToString() == "Action",
                            600, "playing the room");
            // A room started from the editor runs in the HostedByEditor mode.
            Assert.Equal(ActionSceneModes.HostedByEditor, _game.Do(() => scene._currentMode));
            _game.WaitFrames(10);

            // Right is held to walk toward the exit, then Up is pressed while Right stays held,
            // until the editor is the scene again.
            _game.KeyDown("Right");
            _game.WaitFrames(30);
            _game.KeyDown("Up");
            _game.WaitUntil(() => SceneManager.CurrentScene is WorldEditor, 300, "back in the editor");
            // Both keys are released so the next test does not start with them held down.
            _game.KeyUp("Up");
            _game.KeyUp("Right");
        }

        [Fact]
        public void ShareLevelGivesTheRoomCodeOfTheRoom()
        {
            OpenNewWorld();
            _game.Do(() => RoomEditor.MyRoom.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.PickupGem), 7, 9));

            // Share level writes the room's code to SharedRoom.txt in the application folder.
            // Decoding it with FromBase64 must give back both the placed gem and the enclosing
            // wall at (0, 0).
            ChooseFromEditorMenu("Share level");

            string code = File.ReadAllText(BastilleGame.MyApplicationFolder + "SharedRoom.txt");
            var shared = RoomDef.FromBase64(code);
            Assert.Equal(ThingTypes.PickupGem, shared.GetThing(RoomLayers.Main, 7, 9).ThingType);
            Assert.Equal(ThingTypes.Wall, shared.GetThing(RoomLayers.Main, 0, 0).ThingType);
        }
    
        [Fact]
        public void TextEntryRenamesTheWorld()
        {
            OpenNewWorld();
            ChooseFromEditorMenu("Rename world");
            // Enter confirms the new title and hands focus back to the room editor.
            ReplaceText("Tower");

            Assert.Equal("Tower", _game.Do(() => Editor.MyWorld.Title));
            Assert.True(_game.Do(() => RoomEditor.HasExclusiveFocus));
        }

        [Fact]
        public void TextEntryLeftWithBackChangesNothing()
        {
            OpenNewWorld();
            string title = _game.Do(() => Editor.MyWorld.Title);
            ChooseFromEditorMenu("Rename world");
            // Three frames pass before the text is edited; Escape then leaves the entry, so the
            // title is unchanged although its text was.
            _game.WaitFrames(3);
            _game.Press("BackSpace");
            _game.Type("x");
            _game.Press("Escape");

            Assert.Equal(title, _game.Do(() => Editor.MyWorld.Title));
            Assert.True(_game.Do(() => RoomEditor.HasExclusiveFocus));
        }

        [Fact]
        public void SaveWorldAsWritesTheNamedFileToTheCustomWorldsFolder()
        {
            OpenNewWorld();
            ChooseFromEditorMenu("Save world as");
            ReplaceText("Saved As Test");

            string file = Path.Combine(WorldEditor.CustomWorldsFolder, "Saved As Test" + Constants.WorldFilenameSuffix);
            Assert.True(File.Exists(file));
            Assert.Equal(file, _game.Do(() => BastilleGame.User.Settings.DefaultEditorFilename));
            File.Delete(file);
        }

        [Fact]
        public void OpenWorldLoadsAWorldOfTheCustomWorldsFolder()
        {
            // The world file is built and saved directly, with one room in Stage1, before the
            // editor is opened.
            string file = Path.Combine(WorldEditor.CustomWorldsFolder, "Opened By Test" + Constants.WorldFilenameSuffix);
            Directory.CreateDirectory(WorldEditor.CustomWorldsFolder);
            var world = WorldDef.CreateNewUserWorld();
            world.Title = "Opened By Test";
            world.AddRoom(RoomDef.BuildEnclosedRoom(), RegionTypes.Stage1, 0);
            world.Save(file);
            OpenNewWorld();

            ChooseFromEditorMenu("Open world");
            var menu = _game.Do(() => GameSession.Field<MenuControl>(Editor, "_openMenu"));
            // The open menu lists worlds by their titles.
            _game.MoveMenuCursorTo(menu, "Opened By Test");
            _game.Press("Return");

            Assert.Equal("Opened By Test", _game.Do(() => Editor.MyWorld.Title));
            Assert.Equal(1, _game.Do(() => Editor.MyWorld.GetRegion(RegionTypes.Stage1).Length));
            File.Delete(file);
        }

        [Fact]
        public void NameAndAuthorIsKeptInTheWorldFile()
        {
            OpenNewWorld();
            // The text typed for "Name and author" becomes the world's Author; the file saved next
            // is loaded again with WorldDef.Load to read it.
            ChooseFromEditorMenu("Name and author");
            ReplaceText("Ann Author");
            ChooseFromEditorMenu("Save world as");
            ReplaceText("Authored By Test");

            string file = Path.Combine(WorldEditor.CustomWorldsFolder, "Authored By Test" + Constants.WorldFilenameSuffix);
            Assert.Equal("Ann Author", WorldDef.Load(file).Author);
            File.Delete(file);
        }

        [Fact]
        public void LoadRoomFromCodeReplacesTheRoomUnderEdit()
        {
            // A bare RoomDef has no wall at (0, 13), so that cell shows whether the new room
            // replaced the enclosed one; the gem at (4, 4) and start (2, 3) are checked too.
            var shared = new RoomDef { StartPosition = new Point(2, 3) };
            shared.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.PickupGem), 4, 4);
            OpenNewWorld();

            ChooseFromEditorMenu("Load room from code");
            ReplaceText(shared.ToBase64());

            Assert.Equal(ThingTypes.PickupGem, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, 4, 4).ThingType));
            Assert.NotEqual(ThingTypes.Wall, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, 0, 13).ThingType));
            Assert.Equal(new Point(2, 3), _game.Do(() => RoomEditor.MyRoom.StartPosition));
        }

        [Fact]
        public void LoadRoomFromAMalformedCodeKeepsTheRoom()
        {
            OpenNewWorld();
            ChooseFromEditorMenu("Load room from code");
            // A code that cannot be read leaves the room under edit as it was, wall at (0, 13)
            // included.
            ReplaceText("notacode");

            Assert.Equal(ThingTypes.Wall, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, 0, 13).ThingType));
        }

        [Fact]
        public void StoryTabletTextIsTypedInThePropertiesEditor()
        {
            OpenNewWorld();
            var cursor = RoomCursor;
            // The tablet carries InstanceID 7; the text typed for it is stored in the world under
            // that ID, not in the room.
            _game.Do(() => RoomEditor.MyRoom.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.StoryTablet) { InstanceID = 7 }, cursor.X, cursor.Y));

            // The first "x" opens the properties editor on the thing under the cursor, F2 opens
            // the text entry, and the last "x" leaves the properties editor.
            _game.Press("x");
            _game.Press("F2");
            ReplaceText("Mind the gap");
            _game.Press("x");

            Assert.Equal("Mind the gap", _game.Do(() => Editor.MyWorld.GetStoryText(7)));
        }

        [Fact]
        public void PropertiesEditorTurnsTheThingUnderTheCursor()
        {
            OpenNewWorld();
            var cursor = RoomCursor;
            // Placed facing North; "x", Right, "x" must leave it facing Right.
            var gargoyle = new ThingDef(ThingTypes.Gargoyle, Directions.North);
            _game.Do(() => RoomEditor.MyRoom.SetThing(RoomLayers.Main, gargoyle, cursor.X, cursor.Y));

            _game.Press("x");
            _game.Press("Right");
            _game.Press("x");

            Assert.Equal(Directions.Right, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, cursor.X, cursor.Y).Direction));
        }

        [Fact]
        public void CopyPicksUpTheThingUnderTheCursorToPaint()
        {
            OpenNewWorld();
            var cursor = RoomCursor;
            _game.Do(() => RoomEditor.MyRoom.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.PickupGem), cursor.X, cursor.Y));

            // "c" takes the thing under the cursor as the thing to paint; Up moves one row up, so
            // the copy lands at Y - 1.
            _game.Press("c");
            _game.Press("Up");
            _game.Press("z");

            Assert.Equal(ThingTypes.PickupGem, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, cursor.X, cursor.Y - 1).ThingType));
        }

        [Fact]
        public void SetSpawnPointPutsTheStartAtTheCursor()
        {
            OpenNewWorld();
            _game.Press("Up");
            // "v" puts the room's start at the cursor, one row up from the top-left start.
            _game.Press("v");

            Assert.Equal(RoomCursor, _game.Do(() => RoomEditor.MyRoom.StartPosition));
        }

        [Fact]
        public void ThingSelectorChoosesTheThingToPaint()
        {
            OpenNewWorld();
            var selector = _game.Do(() => GameSession.Field<ThingSelector>(RoomEditor, "ThingSelector"));
            // From the selector's warped start, ten presses of "d" and one of "s" land on
            // RoomExit.
            for (int i = 0; i < 10; i++)
                _game.Press("d");
            _game.Press("s");
            Assert.Equal(ThingTypes.RoomExit, _game.Do(() => selector.ThingTemplate.ThingType));

            _game.Press("z");

            var cursor = RoomCursor;
            Assert.Equal(ThingTypes.RoomExit, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, cursor.X, cursor.Y).ThingType));
        }

        [Fact]
        public void BackdropThingsArePaintedBehindTheMainLayer()
        {
            OpenNewWorld();
            // Twelve presses of "d" select EmptyRail, which is painted on the backdrop layer while
            // the main layer cell keeps something else.
            for (int i = 0; i < 12; i++)
                _game.Press("d");
            _game.Press("z");

            var cursor = RoomCursor;
            Assert.Equal(ThingTypes.EmptyRail, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Backdrop, cursor.X, cursor.Y).ThingType));
            Assert.NotEqual(ThingTypes.EmptyRail, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, cursor.X, cursor.Y).ThingType));
        }

        [Fact]
        public void StageLayoutAddsARoomAtAnEmptyPlace()
        {
            OpenStageLayout(false);
            // Right moves the layout cursor to the empty place after the Intro's only room. Return
            // adds a room there, which opens in the room editor as an enclosed room with a wall at
            // (0, 0).
            _game.Press("Right");
            _game.Press("Return");

            Assert.Equal(2, Intro.Length);
            Assert.True(_game.Do(() => RoomEditor.HasExclusiveFocus));
            Assert.Equal(ThingTypes.Wall, _game.Do(() => RoomEditor.MyRoom.GetThing(RoomLayers.Main, 0, 0).ThingType));
        }

        [Fact]
        public void GrabbedRoomMovesAlongTheStage()
        {
            OpenStageLayout(true);
            var before = _game.Do(() => Intro.RoomIDs.ToArray());
            // With two rooms in the Intro, "x" grabs the first, Right moves it and "x" drops it,
            // so the room order is reversed.
            _game.Press("x");
            _game.Press("Right");
            _game.Press("x");

            Assert.Equal(before.Reverse(), _game.Do(() => Intro.RoomIDs.ToArray()));
        }

        [Fact]
        public void GrabbedRoomMovesToTheNextStage()
        {
            OpenStageLayout(false);
            _game.Press("x");
            // Down carries the grabbed room from the Intro to the next stage down, the MainHub,
            // leaving the Intro empty.
            _game.Press("Down");
            _game.Press("x");

            Assert.Equal(0, Intro.Length);
            Assert.Equal(1, _game.Do(() => Editor.MyWorld.GetRegion(RegionTypes.MainHub).Length));
        }

        [Fact]
        public void CopyDuplicatesTheGrabbedRoom()
        {
            OpenStageLayout(false);
            // The gem at (5, 5) marks the room, so the copy made by "c" on the grabbed room can be
            // found as the Intro's last room.
            _game.Do(() => RoomEditor.MyRoom.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.PickupGem), 5, 5));
            _game.Press("x");
            _game.Press("c");

            Assert.Equal(2, Intro.Length);
            var copy = _game.Do(() => Editor.MyWorld.GetRoom(Intro.RoomIDs.Last()));
            Assert.Equal(ThingTypes.PickupGem, copy.GetThing(RoomLayers.Main, 5, 5).ThingType);
        }

        [Fact]
        public void DeleteRemovesTheGrabbedRoom()
        {
            OpenStageLayout(true);
            _game.Press("x");
            // Delete on the grabbed room removes it from both the Intro and the world's room
            // count.
            _game.Press("Delete");

            Assert.Equal(1, Intro.Length);
            Assert.Equal(1, _game.Do(() => Editor.MyWorld.TotalRoomsInWorld));
        }

        [Fact]
        public void StageLayoutChangesTheStageTileset()
        {
            OpenStageLayout(false);
            var before = _game.Do(() => Intro.TileSet);
            // "v" steps the stage's tile set, so it must differ from the one before.
            _game.Press("v");

            Assert.NotEqual(before, _game.Do(() => Intro.TileSet));
        }

        [Fact]
        public void StageMusicGoesRoundTheSongs()
        {
            OpenStageLayout(false);
            // Starting at Credits, "d" gives song 1 and "a" goes back to Credits, so the songs
            // wrap round at Credits.
            _game.Do(() => Intro.SongID = (int)Songs.Credits);
            _game.Press("d");
            Assert.Equal(1, _game.Do(() => Intro.SongID));

            _game.Press("a");
            Assert.Equal((int)Songs.Credits, _game.Do(() => Intro.SongID));
        }

        [Fact]
        public void F2RenamesTheStage()
        {
            OpenStageLayout(false);
            // F2 on the stage layout renames the stage; after Enter focus returns to the stage
            // layout, not the room editor.
            _game.Press("F2");
            ReplaceText("Dungeon");

            Assert.Equal("Dungeon", _game.Do(() => Intro.Name));
            Assert.True(_game.Do(() => StageLayout.HasExclusiveFocus));
        }
    }
}
