/*
 * Runs the world editor scene: a stage layout panel and a room editor panel share the screen with
 * a cheat sheet for whichever panel has focus. A hidden main menu opens on Back and sends each
 * command through RunCommand, which loads, saves or renames worlds, edits the current room or
 * region, or starts a test play. Text prompts go through one KeyboardTextEntry, and the chosen
 * setter is kept in _setText until the text arrives. When a menu or text prompt closes, focus goes
 * back to the panel recorded in _panelBeforeMenu or _panelBeforeText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.LevelData;

namespace TelraNix.Bastille.Editor
{
    /// <summary>
    /// The world editor scene: the stage layout and the room editor of one world side by side
    /// with the focused panel's cheat sheet, and the editor menu.
    /// </summary>
    class WorldEditor : Control, IKeyboardTextConsumer
    {
        /// <summary>
        /// The strip to the right of the room view, from the room's right edge to the editor's
        /// right edge and over the editor's full height; Draw fills it black and draws the focused
        /// panel's cheat sheet in it.
        /// </summary>
        private static readonly Rectangle CheatSheetArea = new Rectangle(Constants.RoomWidthInPixels, 0,
            Constants.EditorWidthInPixels - Constants.RoomWidthInPixels, Constants.EditorHeightInPixels);

        /// <summary>
        /// Shared cheat sheet entries; the static constructor binds them to the same actions
        /// HandleInput reacts to, so the sheet shows the real keys for testing and for the menu.
        /// </summary>
        public static readonly CheatSheetElement _csPlayLevel = new CheatSheetElement("Test room");
        public static readonly CheatSheetElement _csMainMenu = new CheatSheetElement("Editor menu");

        private StageLayoutControl _stageLayout;
        private RoomEditor _roomEditor;
        private MenuControl _mainMenu;
        private MenuControl _openMenu;
        private KeyboardTextEntry _textEntry;
        /// <summary>
        /// The panel that gets focus back when the main menu or the open menu closes; it is set
        /// when Back opens the menu and again when a world is picked from the open menu.
        /// </summary>
        private Control _panelBeforeMenu;
        private Control _panelBeforeText;
        /// <summary>
        /// The setter waiting for the next text typed; each call to the private EnterText replaces
        /// it, so only the latest prompt's setter runs.
        /// </summary>
        private Action<string> _setText;
        /// <summary>
        /// Set by SetWorld so that the next Focus puts the stage layout in front instead of keeping
        /// the room editor focused on a room from the old world.
        /// </summary>
        private bool _worldChanged;

        static WorldEditor()
        {
            _csPlayLevel.SetMappedAction(PlayerActions.OpenEditor);
            _csMainMenu.SetMappedAction(PlayerActions.Back);
        }

        public WorldDef MyWorld { get; private set; }

        public bool HasWorld
        {
            get { return MyWorld != null; }
        }

        public override void Initialize()
        {
            // The two panels hold references to each other, so both are built and linked before
            // either is added as a child.
            _roomEditor = new RoomEditor();
            _stageLayout = new StageLayoutControl();
            _roomEditor.StageLayout = _stageLayout;
            _stageLayout.RoomEditor = _roomEditor;
            // Renaming a region reuses the shared text prompt; the lambda writes to whatever
            // region is current when the text comes back.
            _stageLayout.RenameRegionSelected += (sender, e) =>
                EnterText(MenuStrings.RenameRegion, _stageLayout.CurrentRegion.Name, text => _stageLayout.CurrentRegion.Name = text);
            AddChildControl(_roomEditor);
            AddChildControl(_stageLayout);

            _mainMenu = new MenuControl();
            _mainMenu.Menu = BuildMainMenu();
            _mainMenu.Visible = false;
            _mainMenu.CursorMoved += (sender, e) => SoundEffects.CursorMove.Play();
            _mainMenu.Closed += Menu_Closed;
            AddChildControl(_mainMenu);

            _openMenu = new MenuControl { Visible = false };
            _openMenu.Closed += Menu_Closed;
            AddChildControl(_openMenu);

            _textEntry = new KeyboardTextEntry { Visible = false };
            // Closing the text entry gives focus back to the panel that was focused when EnterText
            // opened it.
            _textEntry.Closed += (sender, e) => _panelBeforeText.Focus();
            AddChildControl(_textEntry);

            // The main menu is sized and centred only after base.Initialize, then its top is moved
            // so it sits in the middle of the editor's height: with editor height H and menu
            // height h, top = (H - h) / 2.
            base.Initialize();
            _mainMenu.AutoSizeAndCenter();
            _mainMenu.TopLeftPosition = new Point(_mainMenu.TopLeftPosition.X, (Constants.EditorHeightInPixels - _mainMenu.Height) / 2);
        }

        /// <summary>
        /// Shared Closed handler for the main menu and the open menu: it hides whichever menu sent
        /// the event and returns focus to _panelBeforeMenu.
        /// </summary>
        private void Menu_Closed(object sender, EventArgs e)
        {
            ((Control)sender).Visible = false;
            _panelBeforeMenu.Focus();
        }

        private Menu BuildMainMenu()
        {
            var menu = new Menu { Header = MenuStrings.WorldEditor };
            AddCommand(menu, "New world", EditorMainMenuCommands.NewWorld);
            AddCommand(menu, "Open world", EditorMainMenuCommands.OpenWorld);
            AddCommand(menu, "Save world", EditorMainMenuCommands.SaveWorld);
            AddCommand(menu, "Save world as", EditorMainMenuCommands.SaveWorldAs);
            AddCommand(menu, "Rename world", EditorMainMenuCommands.RenameWorld);
            AddCommand(menu, "Name and author", EditorMainMenuCommands.EditNameAuthorInfo);
            AddCommand(menu, "Test room", EditorMainMenuCommands.TestRoom);
            AddCommand(menu, "Share level", EditorMainMenuCommands.ShareLevel);
            AddCommand(menu, "Load room from code", EditorMainMenuCommands.LoadRoomFromBase64);
            AddCommand(menu, "Clear room", EditorMainMenuCommands.ClearCurrentRoom);
            AddCommand(menu, "Change tileset", EditorMainMenuCommands.ChangeTileset);
            AddCommand(menu, "Change music", EditorMainMenuCommands.ChangeMusic);
            AddCommand(menu, "Quit to title", EditorMainMenuCommands.QuitToTitle);
            return menu;
        }

        private void AddCommand(Menu menu, string text, EditorMainMenuCommands command)
        {
            // The item keeps the menu open on selection; RunCommand closes the main menu itself,
            // then runs the command.
            var item = new MenuItem(text) { Tag = command, DoesNotCloseMenu = true };
            item.Selected += (sender, e) => RunCommand((EditorMainMenuCommands)((MenuItem)sender).Tag);
            menu.Add(item);
        }

        private void RunCommand(EditorMainMenuCommands command)
        {
            // The menu is closed before the switch, so a command that moves focus (to the stage
            // layout or the open menu) does so after the close.
            SoundEffects.CursorSelect.Play();
            _mainMenu.Close();
            switch (command)
            {
                case EditorMainMenuCommands.NewWorld:
                    SetWorld(WorldDef.CreateNewUserWorld());
                    _stageLayout.Focus();
                    break;
                case EditorMainMenuCommands.OpenWorld:
                    // The open menu is rebuilt each time, so files added to the custom worlds
                    // folder since the last opening show up.
                    _openMenu.Menu = BuildOpenMenu();
                    _openMenu.AutoSizeAndCenter();
                    _openMenu.Focus();
                    break;
                case EditorMainMenuCommands.SaveWorld:
                    SaveWorld();
                    break;
                case EditorMainMenuCommands.SaveWorldAs:
                    EnterText("Save as", MyWorld.Title, SaveWorldAs);
                    break;
                case EditorMainMenuCommands.RenameWorld:
                    EnterText("World name", MyWorld.Title, text => MyWorld.Title = text);
                    break;
                case EditorMainMenuCommands.EditNameAuthorInfo:
                    EnterText("Author", MyWorld.Author, text => MyWorld.Author = text);
                    break;
                case EditorMainMenuCommands.LoadRoomFromBase64:
                    // The prompt starts empty; the code typed goes to LoadRoomFromCode.
                    EnterText("Room code", "", LoadRoomFromCode);
                    break;
                case EditorMainMenuCommands.ShareLevel:
                    ShareLevel();
                    break;
                case EditorMainMenuCommands.ClearCurrentRoom:
                    ClearCurrentRoom();
                    break;
                case EditorMainMenuCommands.ChangeTileset:
                    // After the region's tileset or song changes, SetRegion hands the region to
                    // the room editor again so its view follows the change.
                    _stageLayout.CurrentRegion.NextTileSet();
                    _roomEditor.SetRegion(_stageLayout.CurrentRegion);
                    break;
                case EditorMainMenuCommands.ChangeMusic:
                    var region = _stageLayout.CurrentRegion;
                    // Cycles the song ID through 1 to Songs.MAX: with Songs.MAX as M, an ID of M
                    // gives M % M + 1 = 1, and any lower ID k gives k + 1.
                    region.SongID = region.SongID % (int)Songs.MAX + 1;
                    _roomEditor.SetRegion(region);
                    break;
                case EditorMainMenuCommands.TestRoom:
                    TestRoom();
                    break;
                case EditorMainMenuCommands.QuitToTitle:
                    SceneManager.EnterScene(GameScenes.TitleScreen);
                    break;
            }
        }

        #region World

        /// <summary>
        /// The stage layout gets the world, and _worldChanged makes the next Focus move focus to
        /// the stage layout.
        /// </summary>
        public void SetWorld(WorldDef world)
        {
            MyWorld = world;
            _stageLayout.SetWorld(world);
            _worldChanged = true;
        }

        /// <summary>
        /// Opens the game's own world.
        /// </summary>
        public void LoadDefaultWorld()
        {
            SetWorld(WorldDef.LoadSystemWorld());
        }

        /// <summary>
        /// Opens the world the user last edited, or a new one.
        /// </summary>
        public void LoadUserWorld()
        {
            // The world last saved in the editor is reopened when its filename is set and the file
            // still exists; otherwise a new user world is made.
            string filename = BastilleGame.User.Settings.DefaultEditorFilename;
            SetWorld(!string.IsNullOrEmpty(filename) && File.Exists(filename)
                         ? WorldDef.Load(filename)
                         : WorldDef.CreateNewUserWorld());
        }

        public static string CustomWorldsFolder
        {
            // Backslashes in the folder name become the platform's separator; the folder is joined
            // to MyApplicationFolder by plain concatenation, so that path is expected to end in a
            // separator.
            get { return BastilleGame.MyApplicationFolder + Constants.CustomWorldsFolderName.Replace('\\', Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// Saves the world to its file, or to the custom worlds folder under its title; the game's
        /// own worlds are not overwritten.
        /// </summary>
        public void SaveWorld()
        {
            // With no world, or with a game world while Constants.CanModifySystemWorlds is off,
            // the save is refused with the razz sound.
            if (MyWorld == null || (MyWorld.IsSystemWorld && !Constants.CanModifySystemWorlds))
            {
                SoundEffects.Razz.Play();
                return;
            }

            // A world loaded from a file saves back to that file; a world with no filename yet
            // goes to the custom worlds folder under its title.
            SaveWorldTo(MyWorld.Filename ?? WorldFileInCustomFolder(MyWorld.Title));
        }

        /// <summary>
        /// Saves the world to the custom worlds folder under the name given.
        /// </summary>
        public void SaveWorldAs(string name)
        {
            SaveWorldTo(WorldFileInCustomFolder(name));
        }

        private void SaveWorldTo(string filename)
        {
            // The custom worlds folder is created on every save, even when the file lies
            // elsewhere; Directory.CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(CustomWorldsFolder);
            MyWorld.Save(filename);
            // The filename is stored in the user's settings, which is where LoadUserWorld reads it
            // from next time.
            BastilleGame.User.Settings.SaveDefaultEditorFilename(filename);
        }

        private static string WorldFileInCustomFolder(string name)
        {
            // A null or empty name falls back to "World", so a world with no title saves as
            // "World" plus the world file suffix.
            if (string.IsNullOrEmpty(name))
                name = "World";
            // Each character the platform forbids in file names becomes an underscore; for example
            // "A/B" becomes "A_B".
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return CustomWorldsFolder + name + Constants.WorldFilenameSuffix;
        }

        /// <summary>
        /// The game's own world, then the worlds in the custom worlds folder.
        /// </summary>
        private Menu BuildOpenMenu()
        {
            var menu = new Menu { Header = "Open world" };
            // The game's world always comes first; the custom files follow, sorted by path, and
            // only if the folder exists.
            var files = new List<string> { WorldDef.SystemWorldPath };
            if (Directory.Exists(CustomWorldsFolder))
                files.AddRange(Directory.GetFiles(CustomWorldsFolder, "*" + Constants.WorldFilenameSuffix).OrderBy(file => file));
            foreach (var file in files)
            {
                var item = new MenuItem(Path.GetFileNameWithoutExtension(file)) { Tag = file };
                item.Selected += (sender, e) =>
                {
                    // Each item holds its full path in Tag and loads that world, and the stage
                    // layout becomes the panel that gets focus when the open menu closes.
                    SetWorld(WorldDef.Load((string)((MenuItem)sender).Tag));
                    _panelBeforeMenu = _stageLayout;
                };
                menu.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// The room under edit as a room code (what --level plays): written to SharedRoom.txt in
        /// the game's folder and to the console.
        /// </summary>
        public string ShareLevel()
        {
            // Gives null and plays the razz sound when no room is under edit.
            var room = _roomEditor.MyRoom;
            if (room == null)
            {
                SoundEffects.Razz.Play();
                return null;
            }

            // SharedRoom.txt is overwritten with each share.
            string code = room.ToBase64();
            File.WriteAllText(BastilleGame.MyApplicationFolder + "SharedRoom.txt", code);
            Console.WriteLine("Room code: " + code);
            return code;
        }

        /// <summary>
        /// Empties the room under edit but for its walls all around.
        /// </summary>
        public void ClearCurrentRoom()
        {
            var room = _roomEditor.MyRoom;
            if (room == null)
                return;

            // The room object itself stays the same; only the contents of its cells are replaced,
            // so its ID and start position are kept.
            CopyIntoCurrentRoom(RoomDef.BuildEnclosedRoom());
        }

        /// <summary>
        /// Puts the room a room code holds in place of the room under edit.
        /// </summary>
        public void LoadRoomFromCode(string code)
        {
            RoomDef loaded;
            try
            {
                // A malformed code that throws FormatException counts the same as one that gives
                // null: both end in the razz sound, and the room is not changed. Other exceptions
                // are not caught here.
                loaded = RoomDef.FromBase64(code);
            }
            catch (FormatException)
            {
                loaded = null;
            }
            if (loaded == null || _roomEditor.MyRoom == null)
            {
                SoundEffects.Razz.Play();
                return;
            }
            // CopyIntoCurrentRoom copies only the contents of cells, so the loaded room's start
            // position is set separately.
            _roomEditor.MyRoom.StartPosition = loaded.StartPosition;
            CopyIntoCurrentRoom(loaded);
        }

        /// <summary>
        /// Copies every layer of every cell from the source into the room under edit, keeping that
        /// room's identity, then hands it to the room editor again so the view is rebuilt.
        /// </summary>
        private void CopyIntoCurrentRoom(RoomDef source)
        {
            var room = _roomEditor.MyRoom;
            for (int x = 0; x < Constants.RoomWidthInTiles; x++)
                for (int y = 0; y < Constants.RoomHeightInTiles; y++)
                    foreach (RoomLayers layer in Enum.GetValues(typeof(RoomLayers)))
                        room.SetThing(layer, source.GetThing(layer, x, y), x, y);
            _roomEditor.SetRoom(room);
        }

        /// <summary>
        /// Plays the room under edit, coming back here at its exit.
        /// </summary>
        public void TestRoom()
        {
            var room = _roomEditor.MyRoom;
            if (room == null)
            {
                SoundEffects.Razz.Play();
                return;
            }

            // The action scene gets the whole world in editor-hosted mode and is placed in the
            // current region at the room's position in that region.
            var region = _stageLayout.CurrentRegion;
            SceneManager.ActionSceneInstance.SetWorld(MyWorld, null, ActionSceneModes.HostedByEditor);
            SceneManager.ActionSceneInstance.SetRegionDirectlyForEditing(region, region.GetRoomPosition(room.ID));
            SceneManager.EnterScene(GameScenes.Action);
        }

        #endregion

        #region Text entry

        /// <summary>
        /// Opens the text entry over the focused panel; the consumer gets the text typed.
        /// </summary>
        public void EnterText(IKeyboardTextConsumer consumer, string headerText, string text)
        {
            // The panel to refocus is taken before the prompt opens: the room editor if it has
            // focus, else the stage layout.
            _panelBeforeText = _roomEditor.HasFocus ? (Control)_roomEditor : _stageLayout;
            _textEntry.Open(consumer, headerText, text);
        }

        private void EnterText(string headerText, string text, Action<string> setText)
        {
            // WorldEditor is itself the consumer: the typed text comes back through
            // SetKeyboardText, which calls the setter stored here.
            _setText = setText;
            EnterText(this, headerText, text);
        }

        public void SetKeyboardText(string text)
        {
            // Runs the setter of the latest private EnterText call.
            _setText(text);
        }

        #endregion

        #region Scene

        public override void Focus()
        {
            // Entering the editor switches to the small room view, resizes the screen to the
            // editor's size and shows the mouse pointer.
            BastilleGame.Instance.RoomViewSize = RoomViewSizes.Small;
            BastilleGame.Screen.SetDimensions(Constants.EditorWidthInTiles, Constants.EditorHeightInTiles, false);
            HostGame.IsMouseVisible = true;
            base.Focus();
            // The stage layout takes focus after a world change, or when the room editor was not
            // the focused panel; otherwise the room editor keeps focus.
            if (_worldChanged || !_roomEditor.HasFocus)
                _stageLayout.Focus();
            _worldChanged = false;
        }

        public override void HandleInput()
        {
            // While the main menu has focus, all input goes to the children, so Back and the other
            // shortcuts reach the menu.
            if (_mainMenu.HasFocus)
            {
                base.HandleInput();
                return;
            }

            // The editor's shortcuts apply only while one of the two panels has exclusive focus;
            // otherwise input passes to the children as it is.
            if (_stageLayout.HasExclusiveFocus || _roomEditor.HasExclusiveFocus)
            {
                if (MyController.IsActionSet(PlayerActions.Back))
                {
                    // The focused panel is recorded so Menu_Closed can give focus back to it.
                    _panelBeforeMenu = _roomEditor.HasFocus ? (Control)_roomEditor : _stageLayout;
                    _mainMenu.Focus();
                    return;
                }
                if (MyController.IsActionSet(PlayerActions.OpenEditor))
                {
                    TestRoom();
                    return;
                }
                // Switching to the room editor happens only when a room is loaded; with none, the
                // stage layout keeps focus.
                if (MyController.IsActionSet(PlayerActions.EditorSwitchBetweenPanels))
                {
                    if (_roomEditor.HasFocus)
                        _stageLayout.Focus();
                    else if (_roomEditor.MyRoom != null)
                        _roomEditor.Focus();
                    return;
                }
            }
            base.HandleInput();
        }

        public override void Draw(GameTime gameTime)
        {
            // The cheat sheet is the room editor's when it has focus, and the stage layout's in
            // every other case, including while a menu is open.
            ICheatSheetProvider provider = _roomEditor.HasFocus ? (ICheatSheetProvider)_roomEditor : _stageLayout;
            GraphicsProvider.DrawSolidRectangle(CheatSheetArea, Color.Black, SpriteLayers.UIBackdrop);
            provider.CheatSheet.Draw(GraphicsProvider, MyController, CheatSheetArea);
            // The cheat sheet has just been drawn, so the provider's refresh flag is cleared.
            provider.RefreshNeeded = false;
            base.Draw(gameTime);
        }

        #endregion
    }
}
