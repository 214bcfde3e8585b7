/*
 * Runs the title screen in two phases: first a pulsing prompt waits for OK or Pause, then a main
 * menu appears once the fader has fully faded in and nothing is pending. Initialize must run
 * before Focus, which rebuilds the menus, picks the trial or full menu and fades in. Menu handlers
 * record a pending command and start a fade-out, and the fade-out handler acts on it. Continue is
 * the exception: it only sets a flag so that Update loads the newest save. Update also shows a
 * sign-in message box, times the error text and swaps to the full menu when trial mode ends.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using TelraNix.Bastille.Controls;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using TelraNix.Bastille.LevelData;

namespace TelraNix.Bastille
{
    class TitleScreen : Control
    {
        private static readonly Color BackgroundColor = new Color(12, 6, 16, 255);
        /// <summary>
        /// Pending actions, recorded when a menu item is chosen and carried out when the fade-out
        /// ends or in Update. None means nothing is pending, which Draw requires before it shows
        /// the menu.
        /// </summary>
        private enum TitleScreenCommands
        {
            None,
            QuickEdit,
            GoToEditor,
            NewGame,
            ContinueGame,
            TryingToBuyWithoutPriveleges,
            Credits,
        }

        /// <summary>
        /// Trial mode as of the last Focus or change. Update compares it with the live value to
        /// notice a purchase.
        /// </summary>
        bool _startedInTrialMode = false;

        TitleScreenCommands _nextCommand = TitleScreenCommands.None;
        /// <summary>
        /// Brightness ramp for the prompt, stepped in Update.
        /// </summary>
        int _pressStartColorTimer = 0;
        bool _pressStartColorFadingIn = false;
        TextSprite _errorMsgSprite;
        /// <summary>
        /// Updates left to show the error text. NotifyError sets it to 120.
        /// </summary>
        int _errorMsgSpriteTimer = 0;

        /// <summary>
        /// Set when the Continue fade-out ends. Update then loads the save and clears it.
        /// </summary>
        bool _searchingForSaveFile = false;
        /// <summary>
        /// Switches input, update and drawing from the prompt phase to the menu phase.
        /// </summary>
        bool _startPressed = false;

        Fader _fader = null;

        Menu _mainMenu;
        Menu _mainMenuTrial;
        MenuControl _mainMenuViewer;
        SettingsMenu.SettingsMenuControl _settingsMenu;

        /// <summary>
        /// The game's logo, shown above the menu.
        /// </summary>
        public Texture2D Logo { get; set; }

        IContentService _contentService;

        TextSprite _pressStartSprite;


        #region Initialization
        public TitleScreen()
            : base()
        {
        }

        /// <summary>
        /// Builds the full and trial menus. The trial menu reuses every full-menu item except
        /// Continue, which it replaces with a bracketed item wired to the same handler, so both
        /// paths run the trial check in miContinue_Selected.
        /// </summary>
        private void BuildMenu()
        {
            _mainMenu = new Menu(); 
              _mainMenu.Header = String.Empty;
            
            MenuItem miNewGame = new MenuItem("New Game");
              miNewGame.Selected += new EventHandler(miNewGame_Selected);
              miNewGame.DoesNotCloseMenu = true;
            _mainMenu.Add(miNewGame);
            
            MenuItem miContinue = new MenuItem("Continue");
              miContinue.Selected += new EventHandler(miContinue_Selected);
              
            _mainMenu.Add(miContinue);

            MenuItem miEdit = new MenuItem("Editor");
              miEdit.Selected += new EventHandler(miEdit_Selected);
              miEdit.DoesNotCloseMenu = true;
            _mainMenu.Add(miEdit);

            MenuItem miCredits = new MenuItem("Credits");
              miCredits.Selected += new EventHandler(miCredits_Selected);
            _mainMenu.Add(miCredits);

            MenuItem miScreenSize = new MenuItem("Screen Size");
            miScreenSize.Selected += new EventHandler(miScreenSize_Selected);
            _mainMenu.Add(miScreenSize);

            MenuItem miSettings = new MenuItem(MenuStrings.Settings);
              miSettings.Selected += new EventHandler(miSettings_Selected);
              miSettings.DoesNotCloseMenu = true;
            _mainMenu.Add(miSettings);

            MenuItem miQuit = new MenuItem("Quit");
              miQuit.Selected += new EventHandler(miQuit_Selected);
            _mainMenu.Add(miQuit);


            _mainMenuTrial = new Menu();
              _mainMenuTrial.Header = String.Empty;

            MenuItem miContinueTrial = new MenuItem("(Continue)");
              miContinueTrial.Selected += new EventHandler(miContinue_Selected);

            _mainMenuTrial.Add(miNewGame);
            _mainMenuTrial.Add(miContinueTrial);
            _mainMenuTrial.Add(miEdit);
            _mainMenuTrial.Add(miCredits);
            _mainMenuTrial.Add(miScreenSize);
            _mainMenuTrial.Add(miSettings);
            _mainMenuTrial.Add(miQuit);
        }

        /// <summary>
        /// Moves focus to the settings control. _settingsMenu_Closed hides it and returns focus to
        /// the main menu, and Draw keeps the main menu hidden while settings are visible.
        /// </summary>
        void miSettings_Selected(object sender, EventArgs e)
        {
            SoundEffects.CursorSelect.Play();
            _settingsMenu.Focus();
        }

        void _settingsMenu_Closed(object sender, EventArgs e)
        {
            _settingsMenu.Visible = false;
            _settingsMenu.Enabled = false;
            _mainMenuViewer.Focus();
        }

        void miScreenSize_Selected(object sender, EventArgs e)
        {
            BastilleGame.Instance.ToggleScreenSize();
            SoundEffects.CursorSelect.Play();
        }

        /// <summary>
        /// Creates the child controls and sprites that Focus, Update and Draw use, so it must run
        /// before any of them. The fader covers the whole room area and reports both fade-in and
        /// fade-out completion back here.
        /// </summary>
        public override void Initialize()
        {
            _contentService = Game.Services.GetService(typeof(IContentService)) as IContentService;

            _fader = new Fader();
              _fader.Layer = SpriteLayers.FaderOverlay;
              _fader.FadeOutComplete += this._fader_FadeOutComplete;
              _fader.FadeInComplete += this._fader_FadeInComplete;
            
            _mainMenuViewer = new MenuControl();
              base.AddChildControl(_mainMenuViewer);
              _mainMenuViewer.CannotBeClosed = true;
              _mainMenuViewer.Visible = false;
              _mainMenuViewer.SetDimensions(new Rectangle(0, 5, 30, 4));
              _mainMenuViewer.ShowBorder = false;
              _mainMenuViewer.CursorStyle = CursorStyles.SpinningSoul;
              _mainMenuViewer.CursorMoved += new EventHandler(MenuViewer_CursorMoved);

            _fader.SetDimensions(new Rectangle(0, 0, Constants.RoomWidthInTiles, Constants.RoomHeightInTiles));
            base.AddChildControl(_fader);

            _settingsMenu = new SettingsMenu.SettingsMenuControl();
              _settingsMenu.ShowLanguage = true;
              _settingsMenu.Visible = false;
              _settingsMenu.Enabled = false;
              _settingsMenu.Closed += _settingsMenu_Closed;
            base.AddChildControl(_settingsMenu);


            _pressStartSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
              _pressStartSprite.Text = "Press Start";
              _pressStartSprite.Center(22);

            _errorMsgSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
              _errorMsgSprite.SetPosition(22, 24);
              _errorMsgSprite.DrawColor = Color.Red;

            base.Initialize();
        }
        #endregion


        #region Event Handlers
        private void miQuickEdit_Selected(object sender, System.EventArgs e)
        {
            _nextCommand = TitleScreenCommands.QuickEdit;
            _fader.FadeOut(10);
        }

        private void miCredits_Selected(object sender, System.EventArgs e)
        {
            _nextCommand = TitleScreenCommands.Credits;
            // The credits song starts right away, under a longer fade of 90 against 60 for the
            // other items.
            Songs.Credits.Play();
            _fader.FadeOut(90);
        }

        void MenuViewer_CursorMoved(object sender, EventArgs e)
        {
            SoundEffects.CursorMove.Play();
        }

        private void miEdit_Selected(object sender, EventArgs e)
        {
            SoundEffects.CursorSelect.Play();
            _fader.FadeOut(60);
            _nextCommand = TitleScreenCommands.GoToEditor;
        }

        private void miContinue_Selected(object sender, System.EventArgs e)
        {
            // In trial mode Continue becomes a purchase attempt. If the profile cannot buy, the
            // pending command makes Update show a sign-in message once the guide has closed.
            // Otherwise the save is checked up front, so a missing save shows the error at once
            // instead of after a fade; the actual load happens in Update after the fade-out.
            if (Guide.IsTrialMode)
            {
                bool purchaseSuccessfulOrInitialized = TryPurchaseGame();
                if (!purchaseSuccessfulOrInitialized)
                {
                    _nextCommand = TitleScreenCommands.TryingToBuyWithoutPriveleges;
                }
            }
            else
            {
                if (FindLastSave() == null)
                {
                    NotifyError();
                }
                else
                {
                    _fader.FadeOut(60);
                    _nextCommand = TitleScreenCommands.ContinueGame;
                    SoundEffects.CursorSelect.Play();
                }
            }
        }

        /// <summary>
        /// Hides and disables the menu, then acts on the pending command. ContinueGame only raises
        /// _searchingForSaveFile and leaves the load to Update. None and
        /// TryingToBuyWithoutPriveleges do nothing here.
        /// </summary>
        private void _fader_FadeOutComplete(object sender, System.EventArgs e)
        {
            _mainMenuViewer.Visible = false;
              _mainMenuViewer.Enabled = false;

            switch (_nextCommand)
            {
                case TitleScreenCommands.NewGame:
                    SceneManager.ActionSceneInstance.SetWorld(WorldDef.LoadSystemWorld(),
                        GameState.CreateNew(WorldDef.SystemWorldPath, WorldTypes.System), ActionSceneModes.FullCampaign);
                    SceneManager.EnterScene(GameScenes.Action);
                    break;
                
                case TitleScreenCommands.ContinueGame:
                    _searchingForSaveFile = true;
                    break;

                case TitleScreenCommands.QuickEdit:
                    SceneManager.WorldEditorInstance.LoadDefaultWorld();
                    SceneManager.EnterScene(GameScenes.Editor);
                    break;

                case TitleScreenCommands.GoToEditor:
                    SceneManager.WorldEditorInstance.LoadUserWorld();
                    SceneManager.EnterScene(GameScenes.Editor);
                    break;

                case TitleScreenCommands.Credits:
                    SceneManager.EnterScene(GameScenes.Credits);
                    break;
            }
        }

        private void _fader_FadeInComplete(object sender, System.EventArgs e)
        {
              // The menu receives focus only after the fade-in completes, and HandleInput already
              // ignores input while fading.
              _mainMenuViewer.Focus();
        }
        #endregion


        #region Focus
        public override void Focus()
        {
            // Rebuilds the menus on every entry and resets per-visit state: pending command, save
            // search and error timer.
            BuildMenu();

            _startedInTrialMode = Guide.IsTrialMode;
            if (Guide.IsTrialMode)
            {
                _mainMenuViewer.Menu = _mainMenuTrial;
            }
            else
            {
                _mainMenuViewer.Menu = _mainMenu;
            }

            _searchingForSaveFile = false;

            SceneManager.ActionSceneInstance.ClearGameState();

            _fader.FadeIn(60);

            Songs.DistantCalling.Play();

            BastilleGame.Instance.RoomViewSize = RoomViewSizes.Full;

            
            _mainMenuViewer.Visible = false;
            base.Enabled = true;

            _nextCommand = TitleScreenCommands.None;
            _errorMsgSpriteTimer = 0;

            base.Focus();
        }
        #endregion


        #region Menu Item Event Handlers
        private void miQuit_Selected(object sender, EventArgs e)
        {
            this.Game.Exit();
        }

        private void miNewGame_Selected(object sender, EventArgs e)
        {
            // Holding both shoulder buttons while choosing New Game turns on the action scene's
            // infinite hat mode before the game starts.
            if (MyController.IsButtonDown(Buttons.LeftShoulder) && MyController.IsButtonDown(Buttons.RightShoulder))
            {
                SceneManager.ActionSceneInstance.InfiniteHatModeOn();
                SoundEffects.MagicHat.Play();
            }
            else
            {
                SoundEffects.GameStart.Play();
            }

            _fader.FadeOut(60);
            _mainMenuViewer.Visible = false;

            _nextCommand = TitleScreenCommands.NewGame;
        }
        #endregion
        

        #region Standard Methods
        public override void HandleInput()
        {
            // Before start is pressed, only OK or Pause is watched and the menu gets no input.
            // Afterwards, input is dropped while the fader is moving and is otherwise passed to
            // the child controls.
            if (!_startPressed)
            {
                _startPressed = MyController.IsActionSet(PlayerActions.OK) || MyController.IsActionSet(PlayerActions.Pause);
            }
            else if (_fader.IsFading)
            {
                return;
            }
            else
            {
                base.HandleInput();
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!_startPressed)
            {
                // Trace: the timer starts at 0 with fading-in false, so the first step gives -2,
                // which flips to fading in. It then climbs by 2 to 256, flips, and falls by 2 to
                // 62. The prompt's grey level therefore cycles between about 0.24 and 1, over 97
                // updates each way.
                if (_pressStartColorFadingIn)
                {
                    _pressStartColorTimer += 2;
                    if (_pressStartColorTimer > 255)
                    {
                        _pressStartColorFadingIn = false;
                    }
                }
                else
                {
                    _pressStartColorTimer -= 2;
                    if (_pressStartColorTimer < 64)
                    {
                        _pressStartColorFadingIn = true;
                    }
                }

                Single colorValue = _pressStartColorTimer / 255f;
                Color drawColor = new Color(colorValue, colorValue, colorValue, 1.0f);
                _pressStartSprite.DrawColor = drawColor;
                // In the prompt phase the rest of Update is skipped, so the error timer and
                // pending commands wait.
                base.Update(gameTime);
                return;
            }

            // The save is looked up again and loaded only now, after the fade-out. If no file is
            // found or GameState.Load returns null, the error is shown. Either way the flag and
            // the command are cleared, so this runs once.
            if (_searchingForSaveFile &&
                _nextCommand == TitleScreenCommands.ContinueGame)
            {
                    string saveFile = FindLastSave();
                    GameState savedGame = saveFile == null ? null : GameState.Load(saveFile);
                    if (savedGame != null)
                    {
                        SceneManager.ActionSceneInstance.SetWorld(WorldDef.LoadSystemWorld(), savedGame, ActionSceneModes.FullCampaign);
                        SceneManager.EnterScene(GameScenes.Action);

                        _searchingForSaveFile = false;
                    }
                    else
                    {
                        NotifyError();
                    }

                    _searchingForSaveFile = false;
                    _nextCommand = TitleScreenCommands.None;
            }

            // Waits until no guide UI is showing, such as the sign-in pane opened by
            // TryPurchaseGame, before opening the message box. Clearing the command keeps it to
            // one box.
            if (_nextCommand == TitleScreenCommands.TryingToBuyWithoutPriveleges && !Guide.IsVisible)
            {
                Guide.BeginShowMessageBox(
                    MyController.GamePadPlayerIndex,
                    "Please sign in",
                    "The current profile does not have privileges to purchase. Please select another profile.",
                    new[] { "OK" },
                    0,
                    MessageBoxIcon.Alert,
                    null,
                    null);
                _nextCommand = TitleScreenCommands.None;
            }

            // Trace: NotifyError sets 120, and each update decrements first. The text therefore
            // stays visible for 120 updates, then is hidden when the count would drop below 0,
            // where it is pinned at 0.
            if (--_errorMsgSpriteTimer < 0)
            {
                _errorMsgSpriteTimer = 0;
                _errorMsgSprite.IsVisible = false;
            }
            else
            {
                _errorMsgSprite.IsVisible = true;
            }

            // If trial mode changes while the screen is up, such as after a purchase, the full
            // menu replaces whichever menu is shown.
            if (_startedInTrialMode != Guide.IsTrialMode)
            {
                _mainMenuViewer.Menu = _mainMenu;
                _startedInTrialMode = Guide.IsTrialMode;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Game.GraphicsDevice.Clear(BackgroundColor);

            if (!_startPressed)
            {
                _mainMenuViewer.Visible = false;
                _pressStartSprite.Draw();
            }
            else
            {
                // The menu is shown only when no command is pending, the fade-in has finished and
                // settings are closed. This runs every draw, so it overrides visibility set
                // elsewhere.
                if (_nextCommand == TitleScreenCommands.None && _fader.Stage == FaderStages.FullyFadedIn && !_settingsMenu.Visible)
                {
                    _mainMenuViewer.Visible = true;
                }
                else
                {
                    _mainMenuViewer.Visible = false;
                }
            }

            if (Visible)
            {
                // The logo scale is 1 + (1 - FadeLevel): at FadeLevel 1 it draws at normal size,
                // at 0.5 at 1.5 times, and at 0 at double. The origin (150, 71) is the point
                // placed at (192, 80).
                SpriteBatch.Draw(
                    Logo,
                    new Vector2(192, 80),
                    Logo.Bounds,
                    Color.White,
                    0f,
                    new Vector2(150, 71),
                    1f + (1f - _fader.FadeLevel),
                    SpriteEffects.None,
                    SpriteLayers.Background.ToFloat());
            }

            _errorMsgSprite.Draw();

            base.Draw(gameTime);
        }

        public override void NotifyError()
        {
            // Shows the missing-save text for 120 updates, counted down in Update.
            _errorMsgSprite.Text = "No Save File Found!";
            _errorMsgSpriteTimer = 120;
            _mainMenuViewer.Visible = true;
            SoundEffects.Razz.Play();
        }
        #endregion


        /// <summary>
        /// The most recently written save of the game's own world, or null.
        /// </summary>
        static string FindLastSave()
        {
            // Scans every slot from 1 to MaxSaveFileID and keeps the existing file with the latest
            // write time. A later slot replaces the current pick only if strictly newer, so on
            // equal times the lower slot wins. With no files it returns null.
            string lastSave = null;
            for (int slot = 1; slot <= Constants.MaxSaveFileID; slot++)
            {
                string filename = GameState.CreateSaveFileNameForWorld(WorldDef.SystemWorldPath, WorldTypes.System, slot);
                if (File.Exists(filename) && (lastSave == null || File.GetLastWriteTime(filename) > File.GetLastWriteTime(lastSave)))
                    lastSave = filename;
            }
            return lastSave;
        }

        #region Purchasing
        public static bool TryPurchaseGame()
        {
            // Looks up the signed-in profile on player one's pad. If it exists and may purchase,
            // the marketplace opens and true is returned. Otherwise the sign-in guide opens with
            // one pane, not restricted to online profiles, and false tells miContinue_Selected to
            // queue the sign-in message.
            SignedInGamer gamer = Gamer.SignedInGamers[BastilleGame.PlayerOneController.GamePadPlayerIndex];

            if (gamer != null && gamer.Privileges.AllowPurchaseContent)
            {
                Guide.ShowMarketplace(BastilleGame.PlayerOneController.GamePadPlayerIndex);
                return true;
            }
            else
            {
                Guide.ShowSignIn(1, false);
                return false;
            }
        }
        #endregion
    }
}
