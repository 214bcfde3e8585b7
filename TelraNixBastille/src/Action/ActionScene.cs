/*
 * Runs gameplay as a state machine that Update switches on every frame: it loads regions and
 * rooms, waits on a black screen, fades in, then lets the player act until a death, a door, a quit
 * or the end of the game. Movement works by writing a target into _nextLocation and letting Update
 * compare it with _currentLocation. A different region type triggers a region load, and a
 * different region position triggers a room load. Completion events from the two faders, the pause
 * menu, the story viewer and the room's door event move _state out of its waiting states. SetWorld
 * must run before anything happens, and Initialize must run before Update or Focus because it
 * builds the menus they touch.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelraNix.Bastille.Physics;
using TelraNix.Bastille.Scenes;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Audio;
#endregion

namespace TelraNix.Bastille.Action
{
    class ActionScene : TelraNix.Bastille.Controls.Control
    {

        #region Fields

        /// <summary>
        /// Each value is one step of the Update state machine. Several are waiting states that only
        /// keep the room disabled and are left when a fader or menu event reassigns _state.
        /// </summary>
        private enum ActionSceneStates
        {
            /// <summary>
            /// Update returns at once in this state, so nothing runs until SetWorld picks a
            /// starting state.
            /// </summary>
            Uninitialized,
            /// <summary>
            /// Held while the fullscreen story viewer shows the intro; its Closed handler moves on
            /// to CheckForRegionMovement.
            /// </summary>
            ShowingIntroText,
            CheckForRegionMovement,
            /// <summary>
            /// Waits for _fader's FadeOutComplete, which loads the next region.
            /// </summary>
            FadingCurrentRegionOut,
            /// <summary>
            /// Waits for the scatter fader's FadeOutComplete after a door was taken, which sends
            /// control back to CheckForRegionMovement.
            /// </summary>
            ExitingCurrentRoom,
            CheckForRoomMovement,
            /// <summary>
            /// Counts _waitOnBlackTimer down with the room hidden, then starts the full-area fade
            /// in and moves to the room check.
            /// </summary>
            RegionLoadedDuringRegionTransition,
            /// <summary>
            /// Counts _waitOnBlackTimer down with the room hidden, then starts the scatter fade in.
            /// </summary>
            RoomLoadedWaitingOnBlack,
            /// <summary>
            /// The room is shown but frozen until the scatter fader's FadeInComplete switches to
            /// Action.
            /// </summary>
            FadingRoomIn,
            Action,
            ReturningToHub,
            /// <summary>
            /// Counts _playerDeadDelayTimer down, then reloads the current room.
            /// </summary>
            PlayerDead,
            /// <summary>
            /// Set by the pause menu's Closed handler; the next Update tears down the room and
            /// starts the quit fade.
            /// </summary>
            QuitGameRequested,
            /// <summary>
            /// Waits for _fader's FadeOutComplete, which enters the title screen instead of loading
            /// a region.
            /// </summary>
            Quitting,
            /// <summary>
            /// Re-entered on every Update until the scene is left; it chooses the editor, credits
            /// or statistics scene.
            /// </summary>
            BeatenGame
        }

        //controls
        FullscreenStoryViewer _fullscreenStoryViewer;
        SingleRoomStatsMenu _singleRoomStats;
        /// <summary>
        /// One-shot request, used up by the next SetWorld call that creates a fresh GameState.
        /// </summary>
        bool _infiniteHadModeNextGame = false;
        TelraNix.Bastille.Controls.Fader _fader;
        ScatterFader _scatterFader;
        readonly ActionOverlayText ActionOverlay;
        PauseMenu _pauseMenu;
        readonly RoomInstance RoomInstance;
        StoryTextViewer StoryTextViewer;
        private ISoundEffectsService AudioService;
        GameState _gameState;
        Goat _player;
        /// <summary>
        /// Frame count passed to every scatter fade out and fade in between rooms.
        /// </summary>
        readonly int ScatterFadeTime = 30;

        /// <summary>
        /// Both are null until SetWorld. _currentRegionDef is replaced by SetRegionDef and cleared
        /// on quit, and RoomDefinitionHere treats null as "no room".
        /// </summary>
        WorldDef _currentWorldDef = null;
        RegionDef _currentRegionDef = null;

        /// <summary>
        /// Where the player is now. Update compares it field by field with _nextLocation, so code
        /// that wants to move the player only edits _nextLocation and waits.
        /// </summary>
        WorldLocation _currentLocation = new WorldLocation();
        /// <summary>
        /// Target location. Doors, ReturnToHub, GoToNextRoom and LoadNextRegion write here, and
        /// Update then loads whatever differs.
        /// </summary>
        WorldLocation _nextLocation = new WorldLocation();

        //status
        int _frameSkipTimer;
        /// <summary>
        /// Bookkeeping for CpuOverloadModes.Slowdown; see the frame-skip logic near the top of
        /// Update.
        /// </summary>
        int _slowDownToleranceCounter;
        int _slowDownDurationTimer;
        int _playerDeadDelayTimer;
        /// <summary>
        /// Shared countdown used by RegionLoadedDuringRegionTransition and
        /// RoomLoadedWaitingOnBlack; each path that enters those states sets it first.
        /// </summary>
        int _waitOnBlackTimer;
        ActionSceneStates _state = ActionSceneStates.Uninitialized;

        readonly Color BackgroundColor = Color.Black;

        /// <summary>
        /// Set whenever the scene lacks exclusive focus and cleared only on a frame with no key
        /// pressed, so a key still held when focus returns doesn't reach the player.
        /// </summary>
        bool _suspendPlayerInput = false;

        /// <summary>
        /// When true, leaving FinalStage goes on to the new region instead of BeatenGame.
        /// ReturnToHub sets it and GoToNextRoom clears it.
        /// </summary>
        bool _suppressGameBeaten = false;

        #endregion
        #region Constructor

        public ActionScene()
            : base()
        {
            AudioService = (ISoundEffectsService)Game.Services.GetService(typeof(ISoundEffectsService));
            StoryTextViewer = new StoryTextViewer();
            AddChildControl(StoryTextViewer);
            RoomInstance = new RoomInstance(Game, Constants.RoomWidthInTiles,
                Constants.RoomHeightInTiles);
            // RoomInstance raises this when the player reaches a door; the handler decides what
            // happens based on the current mode.
            RoomInstance.PlayerEnteredDoor += new DoorEventHandler(CurrentRoom_TryEnterDoor);
            RoomInstance.CurrentStoryTextViewer = StoryTextViewer;
            AddChildControl(RoomInstance);
            ActionOverlay = new ActionOverlayText();
            AddChildControl(ActionOverlay);
            _scatterFader = new ScatterFader(Constants.RoomWidthInTiles, Constants.RoomHeightInTiles);
            _scatterFader.Layer = SpriteLayers.ActionFader;
            // Fade-out completion resumes region checking, and fade-in completion hands control to
            // Action.
            _scatterFader.FadeOutComplete += new EventHandler(_scatterFader_FadeOutComplete);
            _scatterFader.FadeInComplete += new EventHandler(_scatterFader_FadeInComplete);
            AddChildControl(_scatterFader);
            _fader = new TelraNix.Bastille.Controls.Fader();
            _fader.Layer = SpriteLayers.ActionFader;
            _fader.FadeOutComplete += new EventHandler(_fader_FadeOutComplete);
            // The full-area fader covers the whole room in pixels and is used for region changes
            // and quitting.
            _fader.SetArea(0, 0, Constants.RoomWidthInPixels, Constants.RoomHeightInPixels);
            AddChildControl(_fader);
        }

        #endregion

        /// <summary>
        /// Only sets a flag; it takes effect on the next SetWorld call that gets a null game state.
        /// </summary>
        public void InfiniteHatModeOn()
        {
            _infiniteHadModeNextGame = true;
        }

        /// <summary>
        /// Reads through _gameState, so it needs a game state from SetWorld and no ClearGameState
        /// call since then.
        /// </summary>
        public bool InfiniteHatMode
        {
            get { return _gameState.InfiniteHatMode; }
        }

        public void ClearGameState()
        {
            _gameState = null;
        }

        public GameState GameState
        {
            get { return _gameState; }
        }

        public WorldDef CurrentWorldDef { get { return _currentWorldDef; } }

        /// <summary>
        /// Any mode other than FullCampaign shortens the black waits: 15 instead of 120 frames
        /// after a region loads, and 2 instead of 25 before a room fades in.
        /// </summary>
        public bool FastRoomTransitions { get { return _currentMode != ActionSceneModes.FullCampaign; } }

        public RegionDef CurrentRegionDef { get { return _currentRegionDef; } }

        public RegionTypes CurrentRegionType
        {
            get
            {
                return _currentLocation.RegionType;
            }
        }

        /// <summary>
        /// These children are built here rather than in the constructor. Focus, HandleInput and
        /// Update read _pauseMenu and _singleRoomStats, so Initialize has to run first.
        /// </summary>
        public override void Initialize()
        {
            _pauseMenu = new PauseMenu(this);
            _pauseMenu.Visible = false;
            _pauseMenu.Focused += new EventHandler(PauseMenu_Focused);
            _pauseMenu.Closed += new EventHandler(PauseMenu_Closed);
            AddChildControl(_pauseMenu);
            _fullscreenStoryViewer = new FullscreenStoryViewer();
            _fullscreenStoryViewer.Closed += new EventHandler(_fullscreenStoryViewer_Closed);
            AddChildControl(_fullscreenStoryViewer);
            _singleRoomStats = new SingleRoomStatsMenu();
            _singleRoomStats.Closed += new EventHandler(_singleRoomStats_Closed);
            AddChildControl(_singleRoomStats);
            base.Initialize();
        }

        /// <summary>
        /// Acts on the option chosen in the single-room stats menu. Replay restarts the same world
        /// with a null game state, so SetWorld builds a fresh GameState. Any unrecognised choice
        /// returns to the title screen.
        /// </summary>
        void _singleRoomStats_Closed(object sender, EventArgs e)
        {
            string value = _singleRoomStats.SelectedOption;
            switch (value)
            {
                case "Replay":
                    OnRoomReplayed();
                    SetWorld(_currentWorldDef, null, ActionSceneModes.SingleRoomWithEditor);
                    break;
                case "BrowseCustomLevels":
                    SceneManager.EnterScene(GameScenes.TitleScreen);
                    BastilleGame.Instance.ShowCustomLevelBrowser();
                    break;
                case "Editor":
                    OpenEditor();
                    break;
                default:
                    SceneManager.EnterScene(GameScenes.TitleScreen);
                    break;
            }
        }

        /// <summary>
        /// Ends the intro text; the next Update starts loading the first region.
        /// </summary>
        void _fullscreenStoryViewer_Closed(object sender, EventArgs e)
        {
            _state = ActionSceneStates.CheckForRegionMovement;
        }

        public ActionSceneModes _currentMode { get; private set; }

        /// <summary>
        /// Zeroing _waitOnBlackTimer means a black wait in progress ends on the next Update, since
        /// 0 is decremented to -1 and passes the below-zero test.
        /// </summary>
        public override void Focus()
        {
            DebugHud.Log("Action scene focus");
            _playerDeadDelayTimer = 0;
            _waitOnBlackTimer = 0;
            ActionOverlay.Reset();
            this.StoryTextViewer.Enabled = true;
            this.StoryTextViewer.Visible = true;
            HostGame.IsMouseVisible = false;
            _singleRoomStats.Visible = false;
            base.Focus();
        }

        /// <summary>
        /// Looping sounds and story text are paused while the menu has focus. Update freezes the
        /// room separately while the menu is visible.
        /// </summary>
        private void PauseMenu_Focused(object sender, EventArgs e)
        {
            SoundPlayer.PauseLoopingSounds();
            this.StoryTextViewer.Enabled = false;
            this.StoryTextViewer.Visible = false;
        }

        /// <summary>
        /// On quit the story text stays hidden, and QuitGameRequested hides it again on the next
        /// Update.
        /// </summary>
        private void PauseMenu_Closed(object sender, EventArgs e)
        {
            if (_pauseMenu.QuitGameSelected)
            {
                _state = ActionSceneStates.QuitGameRequested;
            }
            else
            {
                SoundPlayer.ResumeLoopingSounds();
                this.StoryTextViewer.Enabled = true;
                this.StoryTextViewer.Visible = true;
            }
        }

        void _scatterFader_FadeInComplete(object sender, EventArgs e)
        {
            _state = ActionSceneStates.Action;
        }

        /// <summary>
        /// Reached after a door fade. The region check runs next and falls through to the room
        /// check when only the room position changed.
        /// </summary>
        void _scatterFader_FadeOutComplete(object sender, EventArgs e)
        {
            _state = ActionSceneStates.CheckForRegionMovement;
            _waitOnBlackTimer = Constants.WaitOnBlackTimeBetweenRooms;
        }

        public bool ConfirmOverwriteFile(string filename)
        {
            return true;
        }

        /// <summary>
        /// In SingleRoomWithEditor mode the region's song and tileset are taken from the Intro
        /// region's first room; see SetRegionDef.
        /// </summary>
        bool _getTilesetAndSongFromRoomDef
        {
            get
            {
                return _currentMode == ActionSceneModes.SingleRoomWithEditor;
            }
        }

        /// <summary>
        /// Resets both locations and targets Intro position 0, then picks the start from the game
        /// state. A null game state starts a new game without the intro text. A resumed game goes
        /// to MainHub if Intro is done, and otherwise back to its saved Intro room. The intro text
        /// shows only when that room is 0 and the world is the first system world. The story table
        /// is set in every case.
        /// </summary>
        public void SetWorld(WorldDef world, GameState gameState, ActionSceneModes mode)
        {
            _currentMode = mode;
            _currentWorldDef = world;
            this._currentRegionDef = null;
            this._currentLocation = new WorldLocation();
            _nextLocation = new WorldLocation();
            _nextLocation.RegionType = RegionTypes.Intro;
            _nextLocation.RegionPosition = 0;
            _player = null;
            _gameState = gameState;
            //This is a hack to make sure the intro movie doesn't play over other levels!
            bool needsIntro = false;
            if (_gameState == null)
            {
                _gameState = new GameState(world, -1);
                // The request is cleared here so it applies to exactly one new game.
                if (_infiniteHadModeNextGame)
                {
                    _infiniteHadModeNextGame = false;
                    _gameState.InfiniteHatMode = true;
                }
                needsIntro = false;
            }
            else //We are resuming
            {
                _gameState.MyWorld = _currentWorldDef;
                if (_gameState.IsRegionComplete(RegionTypes.Intro))
                {
                    _nextLocation.RegionType = RegionTypes.MainHub;
                    needsIntro = false;
                }
                else
                {
                    int intropos = _gameState.GetRegionProgress(RegionTypes.Intro);
                    _nextLocation.RegionType = RegionTypes.Intro;
                    _nextLocation.RegionPosition = intropos;
                    if (
                        intropos == 0 &&
                        _currentWorldDef.Title == Constants.SystemWorldsList[0] &&
                        world.IsSystemWorld)
                    {
                        needsIntro = true;
                    }
                    else
                    {
                        needsIntro = false;
                    }
                }
            }
            // The room stays disabled until the state machine reaches Action.
            RoomInstance.Enabled = false;
            StoryTextViewer.Enabled = true;
            if (needsIntro)
            {
                _state = ActionSceneStates.ShowingIntroText;
                string introString = _gameState.InfiniteHatMode ?
                    "You are imprisoned, Goat, for the crime of hat theft. Now dwell here with the " +
                    "others for all eternity!" :
                    StoryStrings.IntroImprisoned;
                _fullscreenStoryViewer.ShowIntroText(introString, Constants.IntroTextFadeTime, 300, world.GetFirstSongPlayed());
                _fullscreenStoryViewer.Focus();
            }
            else
            {
                _state = ActionSceneStates.CheckForRegionMovement;
            }
            this.StoryTextViewer.SetStoryTable(_currentWorldDef);
        }

        /// <summary>
        /// In single-room mode this writes song and tileset into the given RegionDef before reading
        /// them back, so the room played uses the Intro room's look and music. It then sets the
        /// room background colour and the global tileset id, and starts the song.
        /// </summary>
        void SetRegionDef(RegionDef region)
        {
            _currentRegionDef = region;
            if (_getTilesetAndSongFromRoomDef)
            {
                RoomDef introRoom = _currentWorldDef.GetRoom(RegionTypes.Intro, 0);
                _currentRegionDef.SongID = (int)introRoom.DefaultSong;
                _currentRegionDef.TileSet = introRoom.DefaultTileset;
            }
            int tileSet = (int)region.TileSet;
            Songs song = (Songs)_currentRegionDef.SongID;
            RoomInstance.BackgroundColor = GraphicsProvider.GetBackgroundColorForTileset(region.TileSet);
            GraphicsProvider.TileSetID = tileSet;
            song.Play();
        }

        /// <summary>
        /// Sends the player to hub room 0 through the normal region check. Setting
        /// _suppressGameBeaten keeps a return from FinalStage from counting as beating the game.
        /// </summary>
        public void ReturnToHub()
        {
            _suppressGameBeaten = true;
            _nextLocation.RegionPosition = 0;
            _nextLocation.RegionType = RegionTypes.MainHub;
            _state = ActionSceneStates.CheckForRegionMovement;
        }

        /// <summary>
        /// Skips the region check by making the current and next region types equal. The current
        /// position is set to -1 so CheckForRoomMovement sees a difference and loads the room at
        /// regionPosition. EmptyPoint makes LoadCurrentRoom use the room's start position.
        /// </summary>
        public void SetRegionDirectlyForEditing(RegionDef regionDef, int regionPosition)
        {
            BastilleGame.Instance.RoomViewSize = RoomViewSizes.Full;
            BastilleGame.Screen.SetDimensions(
                Constants.RoomWidthInTiles, Constants.RoomHeightInTiles, false);
            _nextLocation.RoomPosition = WorldLocation.EmptyPoint;
            _nextLocation.RegionPosition = regionPosition;
            SetRegionDef(regionDef);
            _currentLocation.RegionPosition = -1;
            _currentLocation.RegionType = regionDef.RegionType;
            _nextLocation.RegionType = regionDef.RegionType;
            ((Songs)_currentRegionDef.SongID).Play();
            _fader.FadeToFullImmediately();
            _state = ActionSceneStates.CheckForRoomMovement;
        }


        /// <summary>
        /// Only FullCampaign looks at the kind of door. In the two editor modes any door ends the
        /// run, opening the editor or the stats menu.
        /// </summary>
        void CurrentRoom_TryEnterDoor(Door door, Creature creature)
        {
            switch (_currentMode)
            {
                case ActionSceneModes.FullCampaign:
                    if (door is RegionEntrance)
                    {
                        // Position 0 here is overwritten by LoadNextRegion with the saved progress
                        // for that region.
                        _nextLocation.RegionType = (door as RegionEntrance).MyRegion;
                        _nextLocation.RegionPosition = 0;
                        StoryTextViewer.HideText();
                        _state = ActionSceneStates.ExitingCurrentRoom;
                        // FadeOutComplete moves the state on later; until then ExitingCurrentRoom
                        // keeps the room disabled.
                        _scatterFader.FadeOut(ScatterFadeTime);
                    }
                    else if (door is RoomExit)
                    {
                        GoToNextRoom();
                    }
                    break;
                case ActionSceneModes.HostedByEditor:
                    OpenEditor();
                    break;
                case ActionSceneModes.SingleRoomWithEditor:
                    OnSingleRoomCompleted();
                    break;
            }

        }

        public void OnRoomReplayed()
        {
        }

        public void OnSingleRoomCompleted()
        {
            ShowSingleRoomStats();
        }

        public void ShowSingleRoomStats()
        {
            _singleRoomStats.MyGameState = _gameState;
            _singleRoomStats.Focus();
        }

        /// <summary>
        /// In the hub a room exit opens every hub door instead of moving. Elsewhere it targets the
        /// next position. Stepping past the last room gives a position with no room, which
        /// LoadCurrentRoom turns into a return to the hub and CheckForRoomMovement marks as region
        /// complete.
        /// </summary>
        public void GoToNextRoom()
        {
            _suppressGameBeaten = false;
            if (_currentRegionDef.RegionType == RegionTypes.MainHub)
            {
                RoomInstance.UnlockAllDoorsInHub();
            }
            else
            {
                _nextLocation.RegionPosition = _currentLocation.RegionPosition + 1;
                StoryTextViewer.HideText();
                _state = ActionSceneStates.ExitingCurrentRoom;
                _scatterFader.FadeOut(ScatterFadeTime);
            }
        }

        /// <summary>
        /// Null while no region is set; otherwise the world's room at the current location, which
        /// is itself null past the end of a region.
        /// </summary>
        RoomDef RoomDefinitionHere
        {
            get
            {
                if (_currentRegionDef == null) return null;
                return _currentWorldDef.GetRoom(_currentLocation);
            }
        }

        /// <summary>
        /// A new Goat is built on every room load, with its own event subscriptions and player
        /// one's controller.
        /// </summary>
        void SpawnPlayer()
        {
            _player = new Goat();
            if (_gameState.InfiniteHatMode) _player.ScarabLink.CanTeleport = true;
            _player.MyController = BastilleGame.PlayerOneController;
            _player.Body.LeavingRoom += new RoomBoundsEventHandler(_player_LeavingRoom);
            _player.MagicHatObtained += new EventHandler(_player_MagicHatObtained);
        }

        void _player_MagicHatObtained(object sender, EventArgs e)
        {
            SoundEffects.MagicHat.Play();
            ActionOverlay.ObtainItem(MenuStrings.MagicHatObtained);
        }

        /// <summary>
        /// A body is destroyed only once it has completely left the room; partly leaving does
        /// nothing here.
        /// </summary>
        void _player_LeavingRoom(Body leavingBody, RoomBoundsState myState, Directions leaveDirection)
        {
            if (myState == RoomBoundsState.CompletelyLeftRoom)
            {
                _player.Destroy();
            }
        }

        public override void Close()
        {
            SoundPlayer.ClearLoopingSounds();
            if (RoomInstance != null) RoomInstance.Close();
            base.Close();
        }

        /// <summary>
        /// An editor that already holds a world keeps it; this world is handed over only when the
        /// editor has none.
        /// </summary>
        public void OpenEditor()
        {
            SceneManager.EnterScene(GameScenes.Editor);
            if (!SceneManager.WorldEditorInstance.HasWorld)
            {
                SceneManager.WorldEditorInstance.SetWorld(_currentWorldDef);
            }
            SceneManager.WorldEditorInstance.Focus();
        }

        #region Methods

        /// <summary>
        /// Pause and restart need exclusive focus and an enabled room, and the pause menu's mode
        /// follows the campaign region or editing. The editor key works in any non-campaign mode,
        /// and in the campaign only on development builds. Player input goes through only when
        /// CanControlPlayer holds.
        /// </summary>
        public override void HandleInput()
        {
            if (HasExclusiveFocus)
            {
                if (RoomInstance.Enabled)
                {
                    if (MyController.IsActionSet(PlayerActions.Pause))
                    {
                        if (_currentMode == ActionSceneModes.FullCampaign)
                        {
                            if (CurrentRegionType == RegionTypes.MainHub)
                            {
                                _pauseMenu.CurrentMode = PauseMenuModes.Hub;
                            }
                            else if (CurrentRegionType == RegionTypes.Intro)
                            {
                                _pauseMenu.CurrentMode = PauseMenuModes.IntroLevel;
                            }
                            else
                            {
                                _pauseMenu.CurrentMode = PauseMenuModes.Subregion;
                            }
                        }
                        else
                        {
                            _pauseMenu.CurrentMode = PauseMenuModes.UserEditing;
                        }
                        _pauseMenu.Focus();
                    }
                    else if (MyController.IsActionSet(PlayerActions.RestartRoom) && _state == ActionSceneStates.Action)
                    {
                        KillPlayer();
                    }
                }
                if (MyController.IsActionSet(PlayerActions.OpenEditor))
                {
                    if (_currentMode != ActionSceneModes.FullCampaign
                        || BastilleGame.IsDevelopmentVersion) OpenEditor();
                }
            }
            if (CanControlPlayer)
            {
                _player.HandleInput();
            }
            base.HandleInput();
        }

        /// <summary>
        /// Fires after a region fade out, or directly from CheckForRegionMovement when there is
        /// nothing to fade. In Quitting it leaves for the title screen; otherwise it sets the black
        /// wait and loads the next region. The state is set before LoadNextRegion so a BeatenGame
        /// set inside that call is not overwritten.
        /// </summary>
        void _fader_FadeOutComplete(object sender, EventArgs e)
        {

            if (_state == ActionSceneStates.Quitting)
            {
                SceneManager.EnterScene(GameScenes.TitleScreen);
            }
            else
            {
                if (FastRoomTransitions)
                {
                    _waitOnBlackTimer = 15;
                }
                else
                {
                    _waitOnBlackTimer = 120;
                }
                _state = ActionSceneStates.RegionLoadedDuringRegionTransition;
                LoadNextRegion();
            }
        }


        /// <summary>
        /// Player input needs no pending suspension, the Action state, a spawned player and
        /// exclusive focus.
        /// </summary>
        bool CanControlPlayer
        {
            get { return !_suspendPlayerInput && _state == ActionSceneStates.Action && _player != null && HasExclusiveFocus; }
        }

        public override void Update(GameTime gameTime)
        {
            // Clears the suspension on the first frame with no key pressed.
            if (_suspendPlayerInput && !MyController.AnyKeyPressed)
            {
                _suspendPlayerInput = false;
            }

            // While paused, the room and scatter fader are frozen and only the children update.
            // The state machine and play time both stop.
            if (_pauseMenu.Visible)
            {
                RoomInstance.Enabled = false;
                _scatterFader.Enabled = false;
                base.Update(gameTime);
                return;
            }
            if (HasExclusiveFocus)
            {
                RoomInstance.Enabled = true;
                _scatterFader.Enabled = true;
                if (_gameState != null)
                {
                    // Play time builds up only on focused, unpaused frames.
                    _gameState.AddTime(BastilleGame.GameTimeThisFrame.ElapsedGameTime);
                }
                // Each slow frame raises the counter and each normal frame lowers it, clamped to
                // 0..3. Four slow frames in a row from zero push it past 3, which clamps it back
                // and arms a 15-frame slowdown. While armed, _frameSkipTimer alternates so every
                // other frame returns early, skipping the state machine and child updates. For
                // example, with the timer at 0 it goes to -1 (skip, reset to 1), then 0 (run),
                // then -1 (skip).
                if (BastilleGame.User.Settings.CpuOverloadMode == CpuOverloadModes.Slowdown)
                {
                    if (gameTime.IsRunningSlowly)
                    {
                        _slowDownToleranceCounter++;
                        if (_slowDownToleranceCounter > 3)
                        {
                            _slowDownToleranceCounter = 3;
                            _slowDownDurationTimer = 15;
                        }
                    }
                    else
                    {
                        _slowDownToleranceCounter--;
                        if (_slowDownToleranceCounter < 0)
                        {
                            _slowDownToleranceCounter = 0;
                        }
                    }
                    // Continued slowness keeps re-arming the 15 frames, because the counter sits
                    // at 3 and each slow frame pushes it to 4 again.
                    if (--_slowDownDurationTimer < 0)
                    {
                        _slowDownDurationTimer = 0;
                    }
                    else if (--_frameSkipTimer < 0)
                    {
                        _frameSkipTimer = 1;
                        return;
                    }
                }
            }
            else
            {
                // Losing focus suspends player input until the keys are released.
                _suspendPlayerInput = true;
            }
            switch (_state)
            {
                case ActionSceneStates.Uninitialized:
                    return;
                case ActionSceneStates.ShowingIntroText:
                    ActionOverlay.Visible = false;
                    RoomInstance.Visible = false;
                    RoomInstance.Enabled = false;
                    break;
                // A region change either ends the game, when leaving FinalStage without
                // suppression, or fades the region out. Setting the current position to -1 makes
                // sure the room check later sees a difference even if the new region starts at the
                // same position.
                case ActionSceneStates.CheckForRegionMovement:
                    if (_currentLocation.RegionType != _nextLocation.RegionType)
                    {
                        if (_currentLocation.RegionType == RegionTypes.FinalStage && !_suppressGameBeaten)
                        {
                            _state = ActionSceneStates.BeatenGame;
                            _gameState.SaveGame();
                            return;
                        }
                        else
                        {
                            _currentLocation.RegionPosition = -1; ;
                            if (_currentLocation.RegionType != RegionTypes.None)
                            {
                                _fader.FadeOut(Constants.RegionFadeOutTime);
                                _state = ActionSceneStates.FadingCurrentRegionOut;
                            }
                            else
                            {
                                // With no current region there is nothing on screen to fade, so
                                // the fade-out completion runs directly and the region loads this
                                // frame.
                                _fader_FadeOutComplete(this, null);
                            }
                        }
                    }
                    else
                    {
                        _state = ActionSceneStates.CheckForRoomMovement;
                    }
                    break;
                case ActionSceneStates.FadingCurrentRegionOut:
                    RoomInstance.Enabled = false;
                    //if fader has completed, then load next region
                    break;
                case ActionSceneStates.RegionLoadedDuringRegionTransition:
                    //if fader has completed, load room 0
                    RoomInstance.Visible = false;
                    RoomInstance.Enabled = false;
                    // With the timer at 15 this state holds for 16 updates: it counts 15 down to
                    // 0, and then -1 passes the test.
                    if (--_waitOnBlackTimer < 0)
                    {
                        _state = ActionSceneStates.CheckForRoomMovement;
                        _fader.FadeIn(Constants.RoomFadeInTime);
                    }
                    break;
                case ActionSceneStates.ExitingCurrentRoom:
                    RoomInstance.Enabled = false;
                    //if player has left the current room and the exit animation is complete, load region and fade in
                    break;
                // A new position loads its room. If that room exists, the overlay and pause
                // subtitle show, for example, "Room 3 of 8" for position 2 in an eight-room
                // region, the progress is stored, and the game saves. If there is no room, the
                // region is marked complete; when no entry point was given, LoadCurrentRoom has
                // already aimed _nextLocation at the hub.
                case ActionSceneStates.CheckForRoomMovement:
                    if (_currentLocation.RegionPosition != _nextLocation.RegionPosition)
                    {
                        // LoadNextRegion has already set the new region type by now, so this also
                        // marks the hub complete when a hub room is first loaded.
                        if (_currentLocation.RegionType == RegionTypes.MainHub)
                        {
                            _gameState.SetRegionComplete(RegionTypes.MainHub);
                        }
                        _currentLocation.RegionPosition = _nextLocation.RegionPosition;
                        LoadCurrentRoom();
                        if (FastRoomTransitions)
                        {
                            _waitOnBlackTimer = 2;
                        }
                        else
                        {
                            _waitOnBlackTimer = 25;
                        }
                        if (RoomDefinitionHere != null)
                        {
                            _state = ActionSceneStates.RoomLoadedWaitingOnBlack;
                            int roomNumber = _currentLocation.RegionPosition;
                            if (!SuppressOverlayText)
                            {
                                this.ActionOverlay.ShowRoomNumber(this._currentLocation.RegionType,
                                    roomNumber + 1, CurrentRegionDef.Length);
                            }
                            if (_currentRegionDef.RegionType != RegionTypes.MainHub)
                            {
                                _pauseMenu.SetSubtitleText(_currentRegionDef.LocalizedName + ": Room " +
                                    (roomNumber + 1) + " of " + CurrentRegionDef.Length);
                            }
                            else
                            {
                                _pauseMenu.SetSubtitleText(String.Empty);
                            }
                            _gameState.SetRegionProgress(_currentRegionDef.RegionType, roomNumber);
                            // Nothing is saved until some region or room is complete, so a fresh
                            // game's opening rooms write no save.
                            if (_gameState.RegionsCompleted > 0 || _gameState.RoomsCompleted > 0)
                            {
                                bool saved = _gameState.SaveGame();
                                if (!saved)
                                {
                                    DebugHud.Log("Save failed!");
                                }
                                else
                                {
                                    ActionOverlay.SaveNotification();
                                }
                            }
                        }
                        else
                        {
                            _gameState.SetRegionComplete(_currentRegionDef.RegionType);
                        }
                    }
                    else
                    {
                        _state = ActionSceneStates.Action;
                    }
                    break;
                case ActionSceneStates.RoomLoadedWaitingOnBlack:
                    RoomInstance.Visible = false;
                    RoomInstance.Enabled = false;
                    // As the fade in begins, the room gets one update pass with a null GameTime,
                    // though it stays disabled until Action.
                    if (--_waitOnBlackTimer < 0)
                    {
                        _state = ActionSceneStates.FadingRoomIn;
                        _scatterFader.FadeIn(ScatterFadeTime);
                        RoomInstance.Update(null);
                    }
                    break;
                case ActionSceneStates.FadingRoomIn:
                    RoomInstance.Visible = true;
                    RoomInstance.Enabled = false;
                    break;
                // Death is checked first, so a missing or expired player always leads to
                // PlayerDead. Otherwise a change written to _nextLocation sends control back
                // through the checks, with region changes handled before room changes.
                case ActionSceneStates.Action:
                    if (_player == null || _player.IsExpired)
                    {
                        _playerDeadDelayTimer = Constants.PlayerRespawnTime;
                        _state = ActionSceneStates.PlayerDead;
                        ActionOverlay.DeathNotification();
                        Sounds.Play(SoundEffects.PlayerDie);
                        _gameState.AddPlayerDeath();
                    }
                    else
                    {
                        if (RoomInstance.IsCleared)
                        {
                            // Object is disabled in RoomInstance, so don't access it
                        }
                        else if (_nextLocation.RegionType != _currentLocation.RegionType)
                        {
                            _state = ActionSceneStates.CheckForRegionMovement;
                            RoomInstance.Visible = false;
                        }
                        else if (_nextLocation.RegionPosition != _currentLocation.RegionPosition)
                        {
                            _state = ActionSceneStates.CheckForRoomMovement;
                            RoomInstance.Visible = false;
                        }
                        else
                        {
                            if (HasExclusiveFocus)
                            {
                                ActionOverlay.Visible = true;
                                RoomInstance.Enabled = true;
                            }

                            RoomInstance.Visible = true;
                        }
                    }
                    break;
                case ActionSceneStates.PlayerDead:
                    // The room is reloaded with a fresh player and goes through the 25-frame black
                    // wait and scatter fade in like a normal entry. It skips the room check, so
                    // progress isn't stored or saved again.
                    if (--_playerDeadDelayTimer < 0)
                    {
                        LoadCurrentRoom(); ;
                        RoomInstance.Visible = false;
                        _state = ActionSceneStates.RoomLoadedWaitingOnBlack;
                        _waitOnBlackTimer = 25;
                    }
                    break;
                // Drops the player and the region, hides the story text and starts the quit fade.
                // FadeOutComplete in Quitting then enters the title screen.
                case ActionSceneStates.QuitGameRequested:
                    _player = null;
                    _state = ActionSceneStates.Quitting;
                    _currentRegionDef = null;
                    StoryTextViewer.HideText();
                    StoryTextViewer.Enabled = false;
                    StoryTextViewer.Visible = false;
                    RoomInstance.Enabled = false;
                    _fader.FadeOut(Constants.QuitGameFadeTime);
                    break;
                case ActionSceneStates.Quitting:
                    break;
                // Reached from a FinalStage exit or when no later region has rooms. Editor modes
                // go back to the editor; a campaign goes to credits for system worlds and to
                // statistics for other worlds.
                case ActionSceneStates.BeatenGame:
                    if (_currentMode != ActionSceneModes.FullCampaign)
                    {
                        OpenEditor();
                    }
                    else
                    {
                        if (_currentWorldDef.IsSystemWorld)
                        {
                            SceneManager.EnterScene(GameScenes.Credits);
                        }
                        else
                        {
                            SceneManager.EnterScene(GameScenes.PlayStatistics);
                        }
                    }
                    break;
            }
            // Whatever state was set above, the room may stay enabled past this point only with
            // focus in Action or PlayerDead.
            if (!HasExclusiveFocus || (!(_state == ActionSceneStates.Action || _state == ActionSceneStates.PlayerDead)))
            {
                RoomInstance.Enabled = false;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Region name and room number overlays appear only in FullCampaign.
        /// </summary>
        bool SuppressOverlayText { get { return _currentMode != ActionSceneModes.FullCampaign; } }

        void CheckForWorldMovement()
        {
            if (_waitOnBlackTimer == 0)
            {
                if (
                    _nextLocation.RegionType != _currentLocation.RegionType ||
                    _nextLocation.RegionPosition != _currentLocation.RegionPosition) return;
            }
            if (_waitOnBlackTimer > 0)
            {
                if (--_waitOnBlackTimer <= 0)
                {
                    if (_currentLocation.RegionType != _nextLocation.RegionType)
                    {
                        _fader.FadeOut(Constants.RegionFadeOutTime);
                    }
                    else if (_currentLocation.RegionPosition != _nextLocation.RegionPosition)
                    {
                        _currentLocation.RegionPosition = _nextLocation.RegionPosition;
                        LoadCurrentRoom();
                    }
                }
            }
        }

        /// <summary>
        /// Returns tryingRegion when it has rooms. Otherwise it searches upward in enum order for
        /// the first region with rooms. The search starts at Stage1 when the hub was requested, or
        /// right after currentRegion otherwise. It returns None when no region with rooms is left
        /// before TOTAL_COUNT; for example, asking for an empty hub lands on Stage1 if Stage1 has
        /// rooms.
        /// </summary>
        RegionTypes ValidateGoingToRegion(RegionTypes currentRegion, RegionTypes tryingRegion)
        {
            RegionTypes result = tryingRegion;
            RegionDef def = _currentWorldDef.GetRegion(tryingRegion);
            if (def.Length == 0)
            {
                if (tryingRegion == RegionTypes.MainHub)
                {
                    result = RegionTypes.Stage1;
                }
                else
                {
                    result = currentRegion + 1;
                }
            }
            else
            {
                return tryingRegion;
            }
            for (RegionTypes i = result; i < RegionTypes.TOTAL_COUNT; i++)
            {
                def = _currentWorldDef.GetRegion(i);
                if (def.Length != 0)
                {
                    return i;
                }
            }
            return RegionTypes.None;
        }

        /// <summary>
        /// Resolves the target region, where None means the game is beaten, and makes it both the
        /// current and next region. It applies the region's look and music, then targets the saved
        /// room for it. Saved progress below 0, or at or beyond the region length, restarts at room
        /// 0; for example, progress 5 in a 5-room region gives 0.
        /// </summary>
        void LoadNextRegion()
        {
            RegionTypes nextRegion = ValidateGoingToRegion(_currentLocation.RegionType, _nextLocation.RegionType);
            if (nextRegion == RegionTypes.None)
            {
                _state = ActionSceneStates.BeatenGame;
                return;
            }
            _currentLocation.RegionType = nextRegion;
            _nextLocation.RegionType = nextRegion;
            this.SetRegionDef(_currentWorldDef.GetRegion(nextRegion));
            if (!SuppressOverlayText)
            {
                ActionOverlay.RegionNameNotification(_currentRegionDef.RegionType, _currentRegionDef.LocalizedName);
                ActionOverlay.Visible = true;
            }

            int currentPosition = _gameState.GetRegionProgress(_currentLocation.RegionType);

            if (currentPosition < 0)
            {
                currentPosition = 0;
            }
            else if (currentPosition >= _currentRegionDef.Length)
            {
                currentPosition = 0;
            }
            _nextLocation.RegionPosition = currentPosition;
        }

        public void OnLoadCurrentRoom()
        {
        }

        /// <summary>
        /// Rebuilds the room at _currentLocation from its definition with a freshly spawned player.
        /// The entry point is _nextLocation.RoomPosition when one is given. Otherwise it is the
        /// room's start tile converted to pixels: tile (3,5) becomes (3*16+8+1, 5*16+8+2) =
        /// (57,90).
        /// </summary>
        private void LoadCurrentRoom()
        {

            OnLoadCurrentRoom();
            RoomInstance.Clear();
            RoomInstance.Enabled = false;
            RoomInstance.Visible = false;
            RoomDef definitionHere = _currentWorldDef.GetRoom(_currentLocation);
            // With no entry point given, a missing room ends the region: the target becomes hub
            // room 0 and control goes back to the region check without loading anything.
            if (_nextLocation.RoomPosition == WorldLocation.EmptyPoint)
            {
                if (definitionHere == null)
                {
                    _nextLocation.RegionType = RegionTypes.MainHub;
                    _nextLocation.RegionPosition = 0;
                    _state = ActionSceneStates.CheckForRegionMovement;
                    RoomInstance.Enabled = false;
                    return;
                }
                _currentLocation.RoomPosition = new Point(
                    RoomDefinitionHere.StartPosition.X * 16 + 8 + 1,
                    RoomDefinitionHere.StartPosition.Y * 16 + 8 + 2);
            }
            else
            {
                _currentLocation.RoomPosition = _nextLocation.RoomPosition;
            }
            if (definitionHere == null)
            {
                _currentLocation.RegionPosition = 0;
                _currentLocation.RoomPosition = new Point(
                    RoomDefinitionHere.StartPosition.X * 16 + 8 + 1,
                    RoomDefinitionHere.StartPosition.Y * 16 + 8 + 2);
                _nextLocation.RegionType = _currentLocation.RegionType;
                _nextLocation.RegionPosition = _currentLocation.RegionPosition;
                _nextLocation.RoomPosition = _currentLocation.RoomPosition;
            }
            RoomInstance.LoadFromDefinition(definitionHere, _gameState);
            // If the position is still EmptyPoint, the room's start tile is used.
            if (_currentLocation.RoomPosition == WorldLocation.EmptyPoint)
            {
                _currentLocation.RoomPosition = new Point(
                    RoomDefinitionHere.StartPosition.X * 16 + 8 + 1,
                    RoomDefinitionHere.StartPosition.Y * 16 + 8 + 2);
            }
            SpawnPlayer();
            // The ScarabLink is added to the room before the goat itself.
            RoomInstance.AddActor(_player.ScarabLink);
            _player.WarpToScreenPosition(_currentLocation.RoomPosition);
            // The stun and facing are applied after the warp, so they use the new position; a
            // start x above 184 pixels turns the goat to face left.
            _player.Stun(1);
            if (_player.Body.XScreenPixels > 184)
            {
                _player.Facing = Directions.Left;
            }
            RoomInstance.AddActor(_player);
            ((Songs)_currentRegionDef.SongID).Play();
            // In replay mode the hub's doors are unlocked on every load.
            if (_currentLocation.RegionType == RegionTypes.MainHub && _gameState.IsInReplayMode)
            {
                RoomInstance.UnlockAllDoorsInHub();
            }
        }

        /// <summary>
        /// The RestartRoom input calls this while in the Action state.
        /// </summary>
        public void KillPlayer()
        {
            if (_player != null)
            {
                _player.Destroy();
            }
        }

        #endregion
    }
}
