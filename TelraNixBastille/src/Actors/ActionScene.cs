/*
 * Runs gameplay as a state machine stepped once per Update, moving the player between rooms and
 * regions of a loaded world behind timed fades. Entry calls (StartNewGame, ContinueGame,
 * ResumeGame, SetRegionDefDirectly) only set fields, and later Update calls load the world file,
 * pick the target region and room, and wait on black before revealing the room. The gap between
 * _currentLocation and _nextLocation drives every transition: doors, room exits and deaths change
 * _nextLocation or the state, and Update moves _currentLocation to catch up. Fader and
 * scatter-fader completion events feed back into the state. GameState carries progress, deaths,
 * play time and hat mode, and SaveGame writes it as XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using TelraNix.Bastille.Actors.OverlayActors;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.LevelData;
using TelraNix.Engine;
using TelraNix.Bastille.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using EasyStorage;

namespace TelraNix.Bastille.Actors
{
	internal class ActionScene : Control
	{
		enum ActionSceneStates
		{
			Uninitialized,
			ShowingIntroText,
			CheckForRegionMovement,
			FadingCurrentRegionOut,
			ExitingCurrentRoom,
			CheckForRoomMovement,
			RegionLoadedDuringRegionTransition,
			RoomLoadedWaitingOnBlack,
			FadingRoomIn,
			Action,
			ReturningToHub,
			PlayerDead,
			QuitGameRequested,
			Quitting,

			BeatenGame,
		}

		enum FileOperationStates
		{
			None,
			SavingGame,
			LoadingSaveGame,
			LoadingWorld,
		}






		/// <summary>
		/// Frames passed to the scatter fader for both room fade-out and fade-in.
		/// </summary>
		readonly int ScatterFadeTime = 50;
		readonly Color BackgroundColor = Color.Black;

		/// <summary>
		/// Consumed once by SetWorld when it creates a fresh GameState, then reset so the following
		/// game starts normally.
		/// </summary>
		bool _infiniteHadModeNextGame = false;

		Fader _fader;
		ScatterFader _scatterFader;
		readonly ActionOverlayText ActionOverlay;
		readonly PauseMenu PauseMenu;
		readonly RoomInstance RoomInstance;
		readonly IStoryTextService StoryTextService;

		ISoundEffectsService AudioService;

		GameState _gameState = null;
		Player _player = null;
		/// <summary>
		/// Where the player is now; compared each update with _nextLocation, and any difference in
		/// region or map position starts a transition.
		/// </summary>
		WorldLocation _currentLocation = new WorldLocation();
		WorldLocation _nextLocation = new WorldLocation();

		WorldDef _currentWorldDef = null;
		RegionDef _currentRegionDef = null;

		bool _showIntroText = false;

		bool _loadGameNextFrame = false;

		WorldDescriptor _currentWorldDescriptor;

		/// <summary>
		/// Together these skip every other frame for a short while after XNA reports the game
		/// running slowly; see Update.
		/// </summary>
		int _frameSkipTimer = 0;
		int _slowDownDurationTimer = 0;
		

		bool _canEnterEditMode = false;

		int _playerDeadDelayTimer = 0;
		/// <summary>
		/// Shared countdown for black pauses: 120 frames after a region loads, 30 after a room
		/// loads or the player respawns.
		/// </summary>
		int _waitOnBlackTimer = 0;
		FileOperationStates _fileOperationState = FileOperationStates.None;
		ActionSceneStates _state = ActionSceneStates.Uninitialized;
		bool _continueGame = false;

		public void InfiniteHatModeOn()
		{
			this._infiniteHadModeNextGame = true;
		}

		/// <summary>
		/// Reads through _gameState, so it throws if no game state exists yet.
		/// </summary>
		public bool InfiniteHatMode
		{
			get
			{
				return _gameState.InfiniteHatMode;
			}
		}

		public void ClearGameState()
		{
			this._gameState = null;
		}

		public GameState GameState { get { return _gameState; } }
		public WorldDef CurrentWorldDef { get { return _currentWorldDef; } }
		public RegionDef CurrentRegionDef { get { return _currentRegionDef; } }
		public RegionTypes CurrentRegionType { get { return _currentLocation.Region; } }
		public MapPosition CurrentMapPosition { get { return _currentLocation.MapPosition; } }

		/// <summary>
		/// Clears leftover death and black-screen countdowns and closes the pause menu so the scene
		/// resumes without stale timers.
		/// </summary>
		public override void Focus()
		{
			DebugHud.Log("Action scene focus");
			this._playerDeadDelayTimer = 0;
			this._waitOnBlackTimer = 0;
			this.ActionOverlay.Reset();
			this.PauseMenu.Close();
			BastilleGame.Instance.RoomViewSize = RoomViewSizes.Full;
			base.Focus();
		}

		public override void NotifySaveComplete()
		{
			SoundEffects.ItemGet.Play();
		}

		void _scatterFader_FadeInComplete(object sender, EventArgs e)
		{
			this._state = ActionSceneStates.Action;
		}

		void _scatterFader_FadeOutComplete(object sender, EventArgs e)
		{
			this._state = ActionSceneStates.CheckForRegionMovement;
		}
		
		public bool ConfirmOverwriteFile(string filename)
		{
			return true;
		}

		/// <summary>
		/// StartNewGame nulls _gameState, so the saved state must be assigned after that call;
		/// SetWorld then keeps it instead of making a new one, and the cleared intro flag skips the
		/// intro text.
		/// </summary>
		public void ContinueGame(GameState gameState)
		{
			this.StartNewGame();
			this._gameState = gameState;
			this._showIntroText = false;
			this._continueGame = true;
		}

		/// <summary>
		/// Only queues work: the next Update sees LoadingWorld, reads the campaign world XML from
		/// disk and calls SetWorld. Clearing _gameState here makes SetWorld start fresh progress.
		/// </summary>
		public void StartNewGame()
		{
			this._continueGame = false;
			WorldDescriptor system = new WorldDescriptor();
			system.Title = Constants.MainCampaignWorldName;
			system.FileName = Constants.MainCampaignWorldDataPath + system.Title + ".world.xml";
			system.IsSystemWorld = true;
			this._showIntroText = true;
			this._currentWorldDef = null;
			this._currentRegionDef = null;
			this._fileOperationState = FileOperationStates.LoadingWorld;
			this._currentWorldDescriptor = system;
			this._loadGameNextFrame = false;
			this._gameState = null;
		}

		/// <summary>
		/// Resets both locations so that the next region differs from the current one, which makes
		/// CheckForRegionMovement load the intro region. An existing _gameState is kept, which is
		/// how continued and resumed games hold progress. The intro string is chosen by hat mode
		/// and shown for 180 and 180 units.
		/// </summary>
		public void SetWorld(WorldDef world)
		{
			this._currentWorldDef = world;
			this._currentRegionDef = null;
			this._currentLocation = new WorldLocation();
			this._nextLocation = new WorldLocation();
			this._nextLocation.Region = RegionTypes.Intro;
			this._nextLocation.MapPosition = MapPosition.Empty;
			this._nextLocation.RoomPosition = ActionScene.EmptyPoint;
			this._player = null;
			if (this._gameState == null)
			{
				this._gameState = new GameState(world);
				if (this._infiniteHadModeNextGame)
				{
					this._infiniteHadModeNextGame = false;
					this._gameState.InfiniteHatMode = true;
				}
			}
			this._gameState.WorldDef = this._currentWorldDef;
			this.RoomInstance.Enabled = false;
			this.StoryTextService.Enabled = true;
			if (!this._showIntroText)
			{
				this._state = ActionSceneStates.CheckForRegionMovement;
				return;
			}
			Songs.Silence.Play();
			this._canEnterEditMode = false;
			this._state = ActionSceneStates.ShowingIntroText;
			string introText = (this._gameState.InfiniteHatMode ? "You are imprisoned, Goat, for the crime of hat theft. Now dwell here with the others for all eternity!" : "You are imprisoned, Goat, for the crime of witchcraft. Now dwell here with the others for all eternity!");
			this.StoryTextService.ShowIntroText(introText, 180, 180);
		}

		/// <summary>
		/// SetWorld keeps the current _gameState, so progress carries over; clearing the room
		/// removes actors of the previous session.
		/// </summary>
		public void ResumeGame(WorldDef world)
		{
			this._currentWorldDef = world;
			this.SetWorld(this._currentWorldDef);
			this._player = null;
			this.RoomInstance.Clear();
		}

		/// <summary>
		/// The request is handled on the next Update: the scene fades out over 60 frames and the
		/// fade-out handler opens the title screen.
		/// </summary>
		public void QuitGame()
		{
			this._state = ActionSceneStates.QuitGameRequested;
		}

		/// <summary>
		/// Proceeds only when the shared save device is ready; otherwise, or on any exception,
		/// NotifyError is called. The worked flag is set inside the save callback only after
		/// serialization returns, so the sound plays only after a completed write.
		/// </summary>
		public void SaveGame()
		{
			var worked = false;
			try
			{
				if (BastilleGame.Instance._sharedSaveDevice.IsReady)
				{
					BastilleGame.Instance._sharedSaveDevice.Save(Constants.SaveStorageContainerName, Constants.SaveFileName, (stream) =>
					{
						using (var writer = new StreamWriter(stream))
						{
							XmlSerializer serializer = new XmlSerializer(typeof(GameState));
							serializer.Serialize(stream, _gameState);
							worked = true;
						}
					});
				}
				else
				{
					NotifyError();
				}
			}
			catch (Exception) 
			{
				NotifyError();
				worked = false;
			}

			if (worked)
			{
                SoundEffects.ItemGet.Play();   
			}

			
		}

		public void SetNextMapPosition(MapPosition mapPosition)
		{
			this._nextLocation.MapPosition = mapPosition;
		}

		/// <summary>
		/// The background lookup uses the Dictionary indexer, so a tile set missing from
		/// BackgroundColorTable throws KeyNotFoundException. The tile set also selects graphics and
		/// the region picks its song.
		/// </summary>
		void SetRegionDef(RegionDef region)
		{
			this._currentRegionDef = region;
			this.RoomInstance.BackgroundColor = (Color)ActionScene.BackgroundColorTable[region.TileSet];
			this.StoryTextService.SetStoryTable(region);
			GraphicsProvider.TileSetID = (int)region.TileSet;
			((Songs)this._currentRegionDef.SongID).Play();
		}

		/// <summary>
		/// Setting the state directly makes the next Update compare regions and fade out if they
		/// differ.
		/// </summary>
		public void SetNextRegion(RegionTypes regionType)
		{
			this._nextLocation.MapPosition = MapPosition.Empty;
			this._nextLocation.Region = regionType;
			this._state = ActionSceneStates.CheckForRegionMovement;
		}

		/// <summary>
		/// Direct entry for a single region: it enables edit mode, fills both faders at once so no
		/// transition shows, and blanks the current map position so it differs from startPosition
		/// and CheckForRoomMovement loads that room next update.
		/// </summary>
		public void SetRegionDefDirectly(RegionDef regionDef, MapPosition startPosition)
		{
			this._canEnterEditMode = true;
			this._nextLocation.RoomPosition = ActionScene.EmptyPoint;
			this._nextLocation.MapPosition = startPosition;
			this.SetRegionDef(regionDef);
			this._currentLocation.MapPosition = MapPosition.Empty;
			this._currentLocation.Region = regionDef.RegionType;
			this._nextLocation.Region = regionDef.RegionType;
			((Songs)this._currentRegionDef.SongID).Play();
			this._scatterFader.FadeToFullImmediately();
			this._fader.FadeToFullImmediately();
			this._state = ActionSceneStates.CheckForRoomMovement;
		}

		/// <summary>
		/// Region entrances scatter-fade out, and their completion handler sets
		/// CheckForRegionMovement, which sees the new region; room exits take the same fade path
		/// but keep the region, so only the room changes.
		/// </summary>
		void CurrentRoom_TryEnterDoor(Door door, Creature creature)
		{
			if (door as RegionEntrance != null)
			{
				this._nextLocation.Region = (door as RegionEntrance).MyRegion;
				this._nextLocation.MapPosition = MapPosition.Empty;
				this.StoryTextService.HideText();
				this._state = ActionSceneStates.ExitingCurrentRoom;
				this._scatterFader.FadeOut(this.ScatterFadeTime);
				return;
			}
			if (door as RoomExit != null)
			{
				this.GoToNextRoom();
			}
		}

		/// <summary>
		/// Asks the region for the room adjacent to the current one; the change is picked up in
		/// CheckForRoomMovement once the scatter fade-out completes.
		/// </summary>
		public void GoToNextRoom()
		{
			this._nextLocation.MapPosition = this._currentRegionDef.GetNextRoomAdjacentTo(this._currentLocation.MapPosition);
			this.StoryTextService.HideText();
			this._state = ActionSceneStates.ExitingCurrentRoom;
			this._scatterFader.FadeOut(this.ScatterFadeTime);
		}

		/// <summary>
		/// Null when no region is set or no room exists at the current map position;
		/// LoadCurrentRoom and CheckForRoomMovement read null as the end of the region.
		/// </summary>
		RoomDef RoomDefinitionHere
		{
			get
			{
				if (this._currentRegionDef == null)
				{
					return null;
				}
				return this._currentRegionDef.GetRoomAt(this._currentLocation.MapPosition);
			}
		}

		/// <summary>
		/// RoomInstance and ScatterFader share the 23 by 14 size, and the full-screen Fader covers
		/// the whole source area. The fade-completion and door subscriptions here connect the child
		/// controls to the state machine.
		/// </summary>
		public ActionScene()
		{
			this.StoryTextService = (IStoryTextService)base.Game.Services.GetService(typeof(IStoryTextService));
			this.AudioService = (ISoundEffectsService)base.Game.Services.GetService(typeof(ISoundEffectsService));
			

			this.RoomInstance = new RoomInstance(base.Game, 23, 14);
			this.RoomInstance.PlayerEnteredDoor += new DoorEventHandler(this.CurrentRoom_TryEnterDoor);
			base.AddChildControl(this.RoomInstance);
			this.PauseMenu = new PauseMenu(this);
			this.PauseMenu.Visible = false;
			base.AddChildControl(this.PauseMenu);
			this.ActionOverlay = new ActionOverlayText();
			base.AddChildControl(this.ActionOverlay);
			this._scatterFader = new ScatterFader(23, 14);
			this._scatterFader.Layer = SpriteLayers.TransitionOverlay;
			this._scatterFader.FadeOutComplete += new EventHandler(this._scatterFader_FadeOutComplete);
			this._scatterFader.FadeInComplete += new EventHandler(this._scatterFader_FadeInComplete);
			base.AddChildControl(this._scatterFader);
			this._fader = new Fader();
			this._fader.Layer = SpriteLayers.TransitionOverlay;
			this._fader.FadeOutComplete += new EventHandler(this._fader_FadeOutComplete);
			this._fader.SetArea(0, 0, Screen.Adapter.TrueSourceWidth, Screen.Adapter.TrueSourceHeight);
			base.AddChildControl(this._fader);
		}




		#region Constants and Fields

		static Rectangle TopHalfScreenRect = new Rectangle(0, 0, Screen.Adapter.TrueSourceWidth, Screen.Adapter.TrueSourceHeight / 2);
		static Rectangle BottomHalfScreenRect = new Rectangle(0, Screen.Adapter.TrueSourceHeight / 2, Screen.Adapter.TrueSourceWidth, Screen.Adapter.TrueSourceHeight / 2);
		static Rectangle FullScreenRect = new Rectangle(0, 0, Screen.Adapter.TrueSourceWidth, Screen.Adapter.TrueSourceHeight);

		/// <summary>
		/// Black at alpha 12 * 16 = 192 of 255, drawn over the full screen while the pause menu is
		/// open.
		/// </summary>
		static readonly Color DarkenedColor = new Color(0, 0, 0, 12 * 16);

		/// <summary>
		/// Sentinel meaning no explicit spawn point: LoadCurrentRoom then places the player at the
		/// room definition's start position.
		/// </summary>
		public static readonly Point EmptyPoint = new Point(-100, -100);

		/// <summary>
		/// Background colour per tile set, read by SetRegionDef.
		/// </summary>
		public static Dictionary<TileSets, Color> BackgroundColorTable = new Dictionary<TileSets, Color>()
		{
			{TileSets.Prison, 		new Color(43, 18, 21)},
			{TileSets.BakedEarth, 	new Color(11, 20, 49)},
			{TileSets.GreenCavern, 	new Color(22, 22, 14)},
			{TileSets.Amethyst, 	new Color(26, 26, 26)},
			{TileSets.CrimsonPit, 	new Color(0, 0, 0)},
			{TileSets.GrayStone, 	new Color(41, 19, 15)},
			{TileSets.FrostCavern, 	new Color(15, 15, 50)},
			{TileSets.BlueEarth, 	new Color(34, 12, 29)},
		};

		#endregion

		#region Update And Draw

		/// <summary>
		/// While story text shows, a shaded half-screen band is drawn on the half the text uses;
		/// the pause menu instead darkens the whole screen. base.Draw then draws the child
		/// controls.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			if (!this.PauseMenu.Visible)
			{
				if (StoryTextService.IsShowingText)
				{
					GraphicsProvider.DrawSolidRectangle(StoryTextService.DrawingUpperHalfOfScreen ? ActionScene.TopHalfScreenRect : ActionScene.BottomHalfScreenRect, StoryTextService.ShaderColor, SpriteLayers.TransitionOverlay);
				}
				this.StoryTextService.TextAnimator.Draw(gameTime);
			}
			else
			{
				GraphicsProvider.DrawSolidRectangle(ActionScene.FullScreenRect, ActionScene.DarkenedColor, SpriteLayers.TransitionOverlay);
			}
			base.Draw(gameTime);
		}

		private void CheckForWorldMovement()
		{
			if (this._waitOnBlackTimer != 0 || this._nextLocation.Region != this._currentLocation.Region || this._nextLocation.MapPosition != this._currentLocation.MapPosition)
			{
				if (this._waitOnBlackTimer > 0 && --this._waitOnBlackTimer <= 0)
				{
					if (this._currentLocation.Region != this._nextLocation.Region)
					{
						this._fader.FadeOut(120);
						return;
					}
					if (this._currentLocation.MapPosition != this._nextLocation.MapPosition)
					{
						this._currentLocation.MapPosition = this._nextLocation.MapPosition;
						this.LoadCurrentRoom();
						return;
					}
				}
				return;
			}
		}

		/// <summary>
		/// Switches to the target region and starts at the room matching saved progress; a negative
		/// progress value is clamped to 0. Only the next map position changes, so
		/// CheckForRoomMovement sees the difference and loads that room.
		/// </summary>
		private void LoadNextRegion()
		{
			this._currentLocation.Region = this._nextLocation.Region;
			this.SetRegionDef(this._currentWorldDef.GetRegion(this._nextLocation.Region));
			this.ActionOverlay.RegionNameNotification(this._currentRegionDef.RegionType, this._currentRegionDef.Name);
			this.ActionOverlay.Visible = true;
			int sequenceNumber = this._gameState.GetRegionProgress(this._currentLocation.Region);
			if (sequenceNumber < 0)
			{
				sequenceNumber = 0;
			}
			this._nextLocation.MapPosition = this._currentRegionDef.GetMapPositionForSequenceNumber(sequenceNumber);
		}

		/// <summary>
		/// Rebuilds the room from its definition and spawns a new player. With no spawn point and
		/// no room here, the game ends in FinalStage; any other region sends the player to the main
		/// hub's first room through a region transition. The spawn pixel comes from the start tile,
		/// e.g. StartPosition (3, 5) gives (3*16+9, 5*16+10) = (57, 90).
		/// </summary>
		private void LoadCurrentRoom()
		{
			this.RoomInstance.Clear();
			this.RoomInstance.Enabled = false;
			this.RoomInstance.Visible = false;
			if (this._nextLocation.RoomPosition == ActionScene.EmptyPoint)
			{
				if (this.RoomDefinitionHere == null)
				{
					if (this._currentLocation.Region == RegionTypes.FinalStage)
					{
						this._state = ActionSceneStates.BeatenGame;
						return;
					}
					this._nextLocation.Region = RegionTypes.MainHub;
					this._nextLocation.MapPosition = this._currentWorldDef.GetRegion(RegionTypes.MainHub).FirstRoomPosition;
					this._state = ActionSceneStates.CheckForRegionMovement;
					this.RoomInstance.Enabled = false;
					return;
				}
				else
				{
                    this._currentLocation.RoomPosition = new Point((RoomDefinitionHere.StartPosition.X * 16) + 8 + 1, (RoomDefinitionHere.StartPosition.Y * 16) + 8 + 2);
				}
			}
			else
			{
				this._currentLocation.RoomPosition = this._nextLocation.RoomPosition;
			}
			// Reached with an explicit spawn point but no room at this position: fall back to the
			// region's first room and copy it into _nextLocation so no further movement is
			// detected.
			if (this.RoomDefinitionHere == null)
			{
				this._currentLocation.MapPosition = this._currentRegionDef.FirstRoomPosition;
				this._currentLocation.RoomPosition = new Point(RoomDefinitionHere.StartPosition.X * 16 + 8 + 1, RoomDefinitionHere.StartPosition.Y * 16 + 8 + 2);
				this._nextLocation.Region = this._currentLocation.Region;
				this._nextLocation.MapPosition = this._currentLocation.MapPosition;
				this._nextLocation.RoomPosition = this._currentLocation.RoomPosition;
			}
			this.RoomInstance.LoadFromDefinition(this.RoomDefinitionHere, this._gameState);
			if (this._currentLocation.RoomPosition == ActionScene.EmptyPoint)
			{
                this._currentLocation.RoomPosition = new Point((RoomDefinitionHere.StartPosition.X * 16) + 8 + 1, (RoomDefinitionHere.StartPosition.Y * 16) + 8 + 2);
			}
			// Each load makes a new Player; the ScarabLink is added before the player, which is
			// placed and stunned for 1 before being added to the room.
			this.SpawnPlayer();
			this.RoomInstance.AddActor(this._player.ScarabLink);
			this._player.WarpToScreenPosition(this._currentLocation.RoomPosition);
			
			this._player.Stun(1);

			
			this.RoomInstance.AddActor(this._player);
			
			((Songs)this._currentRegionDef.SongID).Play();		
		}

		/// <summary>
		/// Binds the locked controller to the new player, and hat mode grants teleport. Leaving the
		/// room bounds destroys the player, which the Action state then reports as a death.
		/// </summary>
		void SpawnPlayer()
		{
			this._player = new Player();
			if (this._gameState.InfiniteHatMode)
			{
				this._player.CanTeleport = true;
			}
			base.InputProvider.LockedPlayerController.ControlledEntity = this._player;
			this._player.Body.LeavingRoom += new RoomBoundsEventHandler(this._player_LeavingRoom);
			this._player.MagicHatObtained += new EventHandler(this._player_MagicHatObtained);
			this._player.Rumble += new EventHandler(this._player_Rumble);
		}

		void _player_Rumble(object sender, EventArgs e)
		{
			base.InputProvider.LockedPlayerController.Rumble();
		}

		void _player_MagicHatObtained(object sender, EventArgs e)
		{
			this.ActionOverlay.ObtainItem("Magic Hat Obtained!");
		}

		void _player_LeavingRoom(Body leavingBody, RoomBoundsState myState, Directions leaveDirection)
		{
			if (myState == RoomBoundsState.Outside)
			{
				this._player.Destroy();
			}
		}

		/// <summary>
		/// Input control is taken from the player first. The editor receives this world and region
		/// only when it has none, and is always moved to the current map position.
		/// </summary>
		public void OpenEditor()
		{
			base.InputProvider.LockedPlayerController.ControlledEntity = null;
			SceneManager.EnterScene(GameScenes.Editor);
			if (!SceneManager.WorldEditorInstance.HasWorld)
			{
				SceneManager.WorldEditorInstance.SetWorld(this._currentWorldDef);
				SceneManager.WorldEditorInstance.SetRegion(this.CurrentRegionType);
			}
			SceneManager.WorldEditorInstance.GoToMapPosition(this.CurrentMapPosition);
			SceneManager.WorldEditorInstance.Focus();
		}

		/// <summary>
		/// Start opens the pause menu in a mode chosen by priority: edit mode, then hub, then
		/// intro, then other regions. Back kills the player only during Action. Both shoulders use
		/// IsButtonDown, so the editor opens on each frame they stay held. B works during the intro
		/// without needing exclusive focus.
		/// </summary>
		public override void HandleInput()
		{
			if (HasExclusiveFocus)
			{
				if (this.RoomInstance.Enabled)
				{
					if (this.InputProvider.IsButtonNew(Buttons.Start))
					{
						if (this._canEnterEditMode)
						{
							PauseMenu.CurrentMode = PauseMenuModes.UserEditing;
						}
						else if (this.CurrentRegionType == RegionTypes.MainHub)
						{
							PauseMenu.CurrentMode = PauseMenuModes.Hub;
						}
						else if (this.CurrentRegionType == RegionTypes.Intro)
						{
							PauseMenu.CurrentMode = PauseMenuModes.IntroLevel;
						}
						else
						{
							PauseMenu.CurrentMode = PauseMenuModes.Subregion;
						}
						this.PauseMenu.Focus();
					}
					else if (this.InputProvider.IsButtonNew(Buttons.Back) && this._state == ActionSceneStates.Action && base.HasExclusiveFocus)
					{
						this.KillPlayer();
					}
				}
				if (this.InputProvider.IsButtonDown(Buttons.LeftShoulder) && this.InputProvider.IsButtonDown(Buttons.RightShoulder) && (this._canEnterEditMode || BastilleGame.IsDevelopmentVersion))
				{
					OpenEditor();
				}
			}
			if (this._state == ActionSceneStates.ShowingIntroText && this.InputProvider.IsButtonNew(Buttons.B))
			{
				// The first press reveals all text still animating; a later press asks the service
				// to hurry the intro along.
				if (this.StoryTextService.TextAnimator.IsTextAnimating)
				{
					this.StoryTextService.TextAnimator.ShowAllText();
				}
				else
				{
					this.StoryTextService.HurryUp();
				}
			}
			base.HandleInput();
		}

		/// <summary>
		/// Used both as the fader event and directly for regions left from the intro with no fade.
		/// Unless quitting, it loads the next region at once and holds black for 120 frames.
		/// </summary>
		void _fader_FadeOutComplete(object sender, EventArgs e)
		{
			if (this._state == ActionSceneStates.Quitting)
			{
				SceneManager.EnterScene(GameScenes.TitleScreen);
				return;
			}
			this._waitOnBlackTimer = 120;
			this._state = ActionSceneStates.RegionLoadedDuringRegionTransition;
			this.LoadNextRegion();
		}

		public override void Close()
		{
			base.InputProvider.LockedPlayerController.ControlledEntity = null;
			this.RoomInstance.Clear();
			base.Close();
		}

		/// <summary>
		/// Loads the world when StartNewGame has queued it, then runs one step of the state
		/// machine. An open pause menu freezes the room and the play clock. Losing exclusive focus
		/// disables the room after the step.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if (this._fileOperationState == FileOperationStates.LoadingWorld)
			{
				_state = ActionSceneStates.Uninitialized;
				using (Stream stream = File.OpenRead(_currentWorldDescriptor.FileName))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(WorldDef));
					object obj = serializer.Deserialize(stream);
					WorldDef def = (WorldDef)obj;
					SetWorld(def);
					this._fileOperationState = FileOperationStates.None;
					// For a continued game the start region comes from saved progress: the hub
					// once the intro is complete, otherwise the intro at its saved room.
					if (this._continueGame)
					{
						this._gameState.WorldDef = this._currentWorldDef;
						if (this._gameState.IsRegionComplete(RegionTypes.Intro))
						{
							this._nextLocation.Region = RegionTypes.MainHub;
						}
						else
						{
							this._nextLocation.Region = RegionTypes.Intro;
							this._nextLocation.MapPosition = this._currentWorldDef.GetRegion(RegionTypes.Intro).GetMapPositionForSequenceNumber(this._gameState.GetRegionProgress(RegionTypes.Intro));
						}
					}
				}
			}
			if (this.PauseMenu.Visible)
			{
				this.RoomInstance.Enabled = false;
				base.Update(gameTime);
				return;
			}
			this.RoomInstance.Enabled = true;
			if (_gameState != null)
			{
				_gameState.AddTime(BastilleGame.GameTimeThisFrame.ElapsedGameTime);
			}
			// Trace: a slow frame sets the timer to 15; for those 15 frames _frameSkipTimer
			// alternates -1 then 0, so every other frame returns early, skipping the state machine
			// and child updates while play time still accrues.
			if (DebugSettings.UseSlowdown)
			{
				
					if (gameTime.IsRunningSlowly)
					{
						this._slowDownDurationTimer = 15;
					}
					if (--this._slowDownDurationTimer < 0)
					{
						this._slowDownDurationTimer = 0;
					}
					else if (--this._frameSkipTimer < 0)
					{
						this._frameSkipTimer = 1;
						return;
					}
				
			}
			switch (_state)
			{
				case ActionSceneStates.Uninitialized:
					return;
				case ActionSceneStates.ShowingIntroText:
					
					ActionOverlay.Visible = false;
					this.RoomInstance.Visible = false;
					this.RoomInstance.Enabled = false;
					if (this.StoryTextService.TextAnimator.IsAllTextShown)
					{
						Songs.NewSurroundings.Play();
					}
					if (!this.StoryTextService.IntroTextAnimating)
					{
						this._state = ActionSceneStates.CheckForRegionMovement;
					}
					break;
				// Leaving the intro needs no fade, so the handler is called directly; any other
				// region first fades out over 120 frames.
				case ActionSceneStates.CheckForRegionMovement:
					if (this._currentLocation.Region != this._nextLocation.Region)
					{
						if (this._currentLocation.Region != RegionTypes.Intro)
						{
							this._fader.FadeOut(120);
							this._state = ActionSceneStates.FadingCurrentRegionOut;
						}
						else
						{
							this._fader_FadeOutComplete(this, null);
						}
					}
					else
					{
						this._state = ActionSceneStates.CheckForRoomMovement;
					}
					break;
				case ActionSceneStates.FadingCurrentRegionOut:
					this.RoomInstance.Enabled = false;
					break;
				// Counts down the 120 frames set by the fader handler, then fades back in over 120
				// frames while the room is loaded.
				case ActionSceneStates.RegionLoadedDuringRegionTransition:

					this.RoomInstance.Visible = false;
					this.RoomInstance.Enabled = false;
					if (--this._waitOnBlackTimer < 0)
					{
						this._state = ActionSceneStates.CheckForRoomMovement;
						this._fader.FadeIn(120);
					}
					break;
				case ActionSceneStates.ExitingCurrentRoom:
					this.RoomInstance.Enabled = false;
					break;
				// LoadCurrentRoom may itself choose BeatenGame or a hub redirect; then no room
				// exists here, this branch leaves that state, and the region is marked complete.
				// Otherwise room progress is saved and room numbers are shown from 1, e.g.
				// sequence 4 shows Room 5.
				case ActionSceneStates.CheckForRoomMovement:
					if (this._currentLocation.MapPosition != this._nextLocation.MapPosition)
					{
						this._currentLocation.MapPosition = this._nextLocation.MapPosition;
						this.LoadCurrentRoom();

						this._waitOnBlackTimer = 30;
						if (this.RoomDefinitionHere != null)
						{
							this._state = ActionSceneStates.RoomLoadedWaitingOnBlack;
							int thisRoomNumber = this.CurrentRegionDef.GetRoomSequenceNumber(this._currentLocation.MapPosition);
							if (this._currentWorldDef.IsSystemWorld)
							{
								this.ActionOverlay.ShowRoomNumber(this._currentLocation.Region, thisRoomNumber + 1, this.CurrentRegionDef.GetTotalUsedRooms());

								if (this._currentRegionDef.RegionType != RegionTypes.MainHub)
								{

									this.PauseMenu.SetSubtitleText(RegionDef.GetLevelNumberString(this._currentRegionDef.RegionType) + ": Room " + (thisRoomNumber + 1) + " of " + (this.CurrentRegionDef.GetTotalUsedRooms()));
								}
							}
							else
							{
								this.PauseMenu.SetSubtitleText(string.Empty);
							}
							this._gameState.SetRegionProgress(this._currentRegionDef.RegionType, thisRoomNumber);
						}
						else
						{
							this._gameState.SetRegionComplete(this._currentRegionDef.RegionType);
						}
					}
					else
					{
						this._state = ActionSceneStates.Action;
					}
					break;
				// After 30 black frames the scatter fade-in starts, whose completion sets Action;
				// a single Update(null) first prepares the room before it shows.
				case ActionSceneStates.RoomLoadedWaitingOnBlack:

					this.RoomInstance.Visible = false;
					this.RoomInstance.Enabled = false;
					if (--this._waitOnBlackTimer < 0)
					{
						this._state = ActionSceneStates.FadingRoomIn;
						this._scatterFader.FadeIn(this.ScatterFadeTime);
						this.RoomInstance.Update(null);
					}
					break;
				case ActionSceneStates.FadingRoomIn:
					this.RoomInstance.Visible = true;
					this.RoomInstance.Enabled = false;
					break;
				// A missing or expired player counts as a death. Otherwise pending region or room
				// changes hide the room and restart the matching check, and only with exclusive
				// focus is the room enabled.
				case ActionSceneStates.Action:
					if (this._player == null || this._player.IsExpired)
					{
						this._playerDeadDelayTimer = 60;
						this._state = ActionSceneStates.PlayerDead;
						this.ActionOverlay.DeathNotification();
						Sounds.Play(SoundEffects.PlayerDie);
						this._gameState.AddPlayerDeath();
					}
					else
					{
						if (!this.RoomInstance.IsCleared)
						{
							if (this._nextLocation.Region != this._currentLocation.Region)
							{
								this._state = ActionSceneStates.CheckForRegionMovement;
								this.RoomInstance.Visible = false;
							}
							else if (this._nextLocation.MapPosition != this._currentLocation.MapPosition)
							{
								this._state = ActionSceneStates.CheckForRoomMovement;
								this.RoomInstance.Visible = false;
							}
							else
							{
								if (HasExclusiveFocus)
								{
									this.ActionOverlay.Visible = true;
									this.RoomInstance.Enabled = true;
								}
								this.RoomInstance.Visible = true;
							}
						}
					}
					break;
				// After 60 frames the current room is rebuilt; _nextLocation usually holds
				// EmptyPoint, so the player respawns at the room's start position.
				case ActionSceneStates.PlayerDead:
					if (--this._playerDeadDelayTimer < 0)
					{
						this.LoadCurrentRoom();
						this.RoomInstance.Visible = false;
						this._state = ActionSceneStates.RoomLoadedWaitingOnBlack;

						this._waitOnBlackTimer = 30;
					}
					break;
				case ActionSceneStates.QuitGameRequested:
					this._player = null;

					this._state = ActionSceneStates.Quitting;
					this._currentRegionDef = null;
					this.StoryTextService.Enabled = false;
					this.StoryTextService.TextAnimator.Visible = false;
					this.RoomInstance.Enabled = false;
					this._fader.FadeOut(60);
					break;
				// The system world goes to the credits; other worlds restart their final stage's
				// first room.
				case ActionSceneStates.BeatenGame:
					
					if (_currentWorldDef.IsSystemWorld)
					{
						SceneManager.EnterScene(GameScenes.Credits);
					}
					else
					{
						_nextLocation.MapPosition = _currentWorldDef.GetRegion(RegionTypes.FinalStage).FirstRoomPosition;
						_state = ActionSceneStates.CheckForRoomMovement;
					}
					break;
			}

			if (!HasExclusiveFocus)
			{
				RoomInstance.Enabled = false;
			}
			base.Update(gameTime);
		}

		/// <summary>
		/// Destroying the player lets the next Action update record the death and start the respawn
		/// delay.
		/// </summary>
		public void KillPlayer()
		{
			if (this._player != null)
			{
				this._player.Destroy();
			}
		}

		#endregion
	}
}
