/*
 * Builds the settings screens as nested controls: a main menu whose rows open a display-mode list,
 * a keyboard remapping menu with its key capture dialog, a shared 0 to 10 volume list, a language
 * list and a restore-defaults confirmation. Each sub-screen is a hidden child that gets focus from
 * a row's Selected handler and reports back through its Closed event. There the owner reads the
 * sub-screen's result properties, writes them to the user's Settings, saves, and in most cases
 * refocuses the main menu. Initialize must run before Focus or any setter, since it builds the
 * inner menus those methods use.
 */
using System;
using System.Collections.Generic;
using TelraNix.Bastille.Controls;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.SettingsMenu
{
    /// <summary>
    /// Lists the four resolution modes and keeps SelectedResolutionMode in step with the
    /// highlighted row; closing the list closes this control so the owner can read the choice.
    /// </summary>
    class DisplayModeSettingsMenu : Control
    {
        Menu _displayModesMenu;
        MenuControl _displayModesMenuControl;
        /// <summary>
        /// Captions for each mode; CreateMenuItemForResolution indexes this directly, so a mode
        /// without an entry here would throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<ResolutionModes, string> ResolutionDisplayNames = new Dictionary<ResolutionModes, string>() 
        { 
            {ResolutionModes.FullscreenFramed, MenuStrings.Fullscreen}, 
            {ResolutionModes.FullscreenExpanded, MenuStrings.FullscreenExpanded},
            {ResolutionModes.Windowed, MenuStrings.Windowed}, 
            {ResolutionModes.WindowedReduced, MenuStrings.WindowedReduced}
        };

        public ResolutionModes SelectedResolutionMode { get; private set; }

        /// <summary>
        /// Puts the cursor on the row tagged with mode, then records mode and focuses the list; if
        /// no row matches, the cursor stays where it was but the property is still set.
        /// </summary>
        public void SetResolutionMode(ResolutionModes mode)
        {
            for (int i = 0; i < _displayModesMenu.Length; ++i)
            {
                if (mode == (ResolutionModes)_displayModesMenu[i].Tag)
                {
                    _displayModesMenuControl.SetCursorPosition(i);
                }
            }
            SelectedResolutionMode = mode;
            _displayModesMenuControl.Focus();
        }

            
        public override void Initialize()
        {
            _displayModesMenu = new Menu() { Header = MenuStrings.DisplayMode };
            _displayModesMenu.Add(CreateMenuItemForResolution(ResolutionModes.FullscreenFramed));
            _displayModesMenu.Add(CreateMenuItemForResolution(ResolutionModes.FullscreenExpanded));
            _displayModesMenu.Add(CreateMenuItemForResolution(ResolutionModes.Windowed));
            _displayModesMenu.Add(CreateMenuItemForResolution(ResolutionModes.WindowedReduced));

            _displayModesMenuControl = new MenuControl();
            _displayModesMenuControl.Menu = _displayModesMenu;
            _displayModesMenuControl.AutoSizeAndCenter();
            _displayModesMenuControl.Closed += (sender, eventArgs) =>
            {
                Close();
            };
            _displayModesMenuControl.CursorMoved += (sender, eventArgs) =>
            {
                // Every row comes from CreateMenuItemForResolution and carries a ResolutionModes
                // tag, so this cast matches the menu built above.
                SelectedResolutionMode = (ResolutionModes)(sender as MenuControl).CurrentMenuItem.Tag;
            };

          
            AddChildControl(_displayModesMenuControl);
            base.Initialize();
        }

        static MenuItem CreateMenuItemForResolution(ResolutionModes r)
        {
            MenuItem menuItem = new MenuItem(ResolutionDisplayNames[r]);
            menuItem.Tag = r;
            return menuItem;
        }
    }


    /// <summary>
    /// Waits for one key press or left/right mouse click, stores it in CapturedKey or
    /// CapturedMouseButton and closes; the owner reads those properties in its Closed handler.
    /// Capture is only armed after a frame with no key and neither button down, so the press that
    /// opened the dialog is not taken as the new binding.
    /// </summary>
    class KeyMapperDialog : Control, IControllable
    {
        public string HeaderText = MenuStrings.PressNewKey;
        Vector2 HeaderTextPos;
        Window _window = new Window();
        Point _textDrawPos;
        TextSprite _invalidKeyNotificationSprite;
        /// <summary>
        /// Update calls left during which the red invalid-key message stays visible; set to 120
        /// after a rejected key.
        /// </summary>
        int _invalidKeyTimer;
        /// <summary>
        /// False until a fully released frame has been seen; cleared after a rejected key so that
        /// key must be let go before another try counts.
        /// </summary>
        bool _readyToCaptureKey;
        public override void Initialize()
        {
            _invalidKeyNotificationSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            _invalidKeyNotificationSprite.Text = MenuStrings.InvalidKey;
            _invalidKeyNotificationSprite.DrawColor = Color.Red;
            _invalidKeyNotificationSprite.Center(20);
            _window = new Window();
            _window.SetSizeCentered(20, 3); 
            AddChildControl(_window);
            // The header text is drawn 16 in from the window's top-left corner on each axis.
            _textDrawPos = new Point(_window.TopLeftPosition.X + 16, _window.TopLeftPosition.Y + 16);
            base.Initialize();
        }
        public override void Focus()
        {
            
            // Clears the last result, so the owner sees (Keys)0 and MouseButtons.None unless
            // something new is captured this time.
            _invalidKeyTimer = 0;
            CapturedKey = (Keys)0;
            CapturedMouseButton = MouseButtons.None;
            _readyToCaptureKey = false;
            HeaderTextPos = new Vector2(0, 0);
            base.Focus();
        }
        public Keys CapturedKey { get; private set; }
        public MouseButtons CapturedMouseButton { get; private set; }

        public override void HandleInput()
        {
            if (MyController.IsActionSet(PlayerActions.Back))
            {
                Close();
            }
            base.HandleInput();
        }
        public override void Close()
        {
            Visible = false;
            base.Close();
        }
        /// <summary>
        /// The rejections are tested first, so a key lying in both a rejected range and an accepted
        /// range (LeftWindows to Sleep falls inside Space to RightAlt) is rejected; anything
        /// outside Tab to CapsLock and Space to RightAlt is also rejected.
        /// </summary>
        static bool IsKeyValidToMap(Keys k)
        {
            if (k == Keys.F10) return false;
            if (k == Keys.Escape) return false;
            if (k >= Keys.LeftWindows && k <= Keys.Sleep) return false;
            if (k >= Keys.Tab && k <= Keys.CapsLock) return true;
            if (k >= Keys.Space && k <= Keys.RightAlt) return true;
            return false;
        }
        public override void Update(GameTime gameTime)
        {
            // With the timer at 120, the message stays visible for the next 120 Update calls; on
            // the call that takes it below 0, the timer is clamped back to 0 and the message is
            // hidden.
            if (--_invalidKeyTimer < 0)
            {
                _invalidKeyTimer = 0;
                _invalidKeyNotificationSprite.IsVisible = false;
            }
            else
            {
                _invalidKeyNotificationSprite.IsVisible = true;
            }

            // Input is read only while this dialog holds exclusive focus.
            if (HasExclusiveFocus)
            {
                bool keyboardClear = false;
                KeyboardState kState = Keyboard.GetState();
                if (kState.GetPressedKeys().Length > 0)
                {
                    if (_readyToCaptureKey)
                    {
                        // When several keys are down, only the first entry returned by
                        // GetPressedKeys is considered.
                        Keys tryCapture = kState.GetPressedKeys()[0];
                        // Escape closes the dialog with CapturedKey left at (Keys)0, which the
                        // owner treats as no change.
                        if (tryCapture == Keys.Escape)
                        {
                            CapturedKey = (Keys)0;
                        }
                        else if (IsKeyValidToMap(tryCapture))
                        {
                            CapturedKey = tryCapture;
                        }
                        else
                        {
                            // A rejected key shows the message, plays a sound and disarms capture;
                            // the return skips Close and base.Update for this frame, so the dialog
                            // stays open.
                            CapturedKey = (Keys)0;
                            _invalidKeyTimer = 120;
                            SoundEffects.ArcDisconnect.Play();
                            _readyToCaptureKey = false;
                            return;
                        }
                        Close();
                    }
                }
                else
                {
                    keyboardClear = true;
                }
                
                bool mouseClear = false;
                MouseState mState = Mouse.GetState();
                // Left is tested before right, so the left button wins if both are held; a click
                // leaves CapturedKey at (Keys)0.
                if (mState.LeftButton == ButtonState.Pressed)
                {
                    if (_readyToCaptureKey)
                    {
                        CapturedMouseButton = MouseButtons.LeftButton;
                        Close();
                    }
                }
                else if (mState.RightButton == ButtonState.Pressed)
                {
                    if (_readyToCaptureKey)
                    {
                        CapturedMouseButton = MouseButtons.RightButton;
                        Close();
                    }
                }
                else
                {
                    mouseClear = true;
                }

                
                // Capture is armed only on a frame where the keyboard and both mouse buttons are
                // all released.
                if (keyboardClear)
                {
                    if (mouseClear)
                    _readyToCaptureKey = true;
                }
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            GraphicsProvider.DrawString(HeaderText, Fonts.Vinque, _textDrawPos.X, _textDrawPos.Y, false, Color.White, true);
            _invalidKeyNotificationSprite.Draw();
        }
    }

    /// <summary>
    /// Shows one row per mapped player action, each with a small label beside it naming the bound
    /// key, plus a final save row. Selecting an action row opens the key mapper; when the mapper
    /// closes, a captured key goes to TrySetMappedKey for the highlighted action and the rows are
    /// rebuilt.
    /// </summary>
    class KeyboardSettingsMenu : Control
    {
        TextSprite _toolTipSprite;

        KeyMapperDialog _keyMapper;
        Menu _keyboardSettingsMenu;
        MenuControl _keyboardSettingsMenuControl;

        /// <summary>
        /// One label per action, filled in Initialize and positioned and refreshed by RebuildMenu.
        /// </summary>
        Dictionary<PlayerActions, TinyLabel> _tinyLabelTable;

        public override void Initialize()
        {
            _toolTipSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            _toolTipSprite.DrawColor = Color.Gray;
            _toolTipSprite.Text = MenuStrings.PressEnterToRemapKey;
            _toolTipSprite.Center(26);
            _tinyLabelTable = new Dictionary<PlayerActions, TinyLabel>();
            _keyMapper = new KeyMapperDialog();
            _keyMapper.Closed += _keyMapper_Closed;
            _keyMapper.Visible = false;
            AddChildControl(_keyMapper);
            _keyboardSettingsMenu = new Menu() { Header = MenuStrings.KeyboardControls };
            var actionList = Bastille.BastilleGame.PlayerOneController.GetMappedActionList();
            foreach (var playerAction in actionList)
            {
                // Placeholder caption, replaced by the action's short name in RebuildMenu each
                // time this control is focused.
                MenuItem mi = new MenuItem("ITEM");
                mi.Tag = playerAction;
                // Selecting the row leaves the list open while the mapper dialog is shown.
                mi.DoesNotCloseMenu = true;
                mi.Selected += (sender, eventArgs) =>
                {
                    // Labels are hidden while the dialog is up; RebuildMenu makes them visible
                    // again after it closes.
                    foreach (var label in _tinyLabelTable.Values)
                    {
                        label.Visible = false;
                    }
                    _keyMapper.Focus();
                };
                _keyboardSettingsMenu.Add(mi);

                TinyLabel label2 = new TinyLabel();
                _tinyLabelTable[playerAction] = label2;
                label2.Text = MyController.GetKeyMappedToAction(playerAction).GetShortName();

                AddChildControl(label2);

            }
            {

                // The save row has no Tag and no Selected handler; RebuildMenu skips rows without
                // a Tag.
                MenuItem mi = new MenuItem(MenuStrings.MenuSave);
                _keyboardSettingsMenu.Add(mi);
            }





            _keyboardSettingsMenuControl = new MenuControl();
            _keyboardSettingsMenuControl.Menu = _keyboardSettingsMenu;
            _keyboardSettingsMenuControl.AutoSizeAndCenter(4);
            _keyboardSettingsMenuControl.Closed += (sender, eventArgs) =>
            {
                Close();
            };

            AddChildControl(_keyboardSettingsMenuControl);
            base.Initialize();
        }
        public override void Focus()
        {
            RebuildMenu();
            _keyboardSettingsMenuControl.Focus();
            base.Focus();
        }
        /// <summary>
        /// Puts each tagged row's label 168 to the right of the menu's left edge, starting 32 below
        /// its top and stepping 16 per tagged row; for example, the third action's label lands at
        /// top + 64. The untagged save row adds no step, and because it is last this does not shift
        /// any label.
        /// </summary>
        private void RebuildMenu()
        {
            int yPos = _keyboardSettingsMenuControl.TopLeftPosition.Y + 32;
            foreach(var item in _keyboardSettingsMenu.Items)
            {
                if (item.Tag != null)
                {
                    PlayerActions action = (PlayerActions)item.Tag;
                    Keys k = Bastille.BastilleGame.PlayerOneController.GetKeyMappedToAction(action);
                    item.Text = action.GetShortName();
                    TinyLabel label = _tinyLabelTable[action];
                    label.TopLeftPosition = new Point(_keyboardSettingsMenuControl.TopLeftPosition.X + 168, yPos);
                    label.Text = MyController.GetKeyMappedToAction(action).GetShortName();
                    label.Visible = true;
                    yPos += 16;
                }
            }
        }
        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn, children included, until the list is fully open; the tooltip shows
            // only while the list itself has exclusive focus, so it is hidden while the mapper is
            // up.
            if (_keyboardSettingsMenuControl.IsFullyOpen)
            {
                if (_keyboardSettingsMenuControl.HasExclusiveFocus)
                {
                    _toolTipSprite.Draw();
                }
                base.Draw(gameTime);
            }
           
        }
       
        /// <summary>
        /// Applies the captured key to the action of the row still under the cursor; a zero key,
        /// from Escape or from a mouse click, leaves the mapping as it was. A captured mouse button
        /// is not applied here.
        /// </summary>
        void _keyMapper_Closed(object sender, EventArgs e)
        {
            if (_keyMapper.CapturedKey != (Keys)0)
            {
                Bastille.BastilleGame.PlayerOneController.TrySetMappedKey((PlayerActions)_keyboardSettingsMenuControl.CurrentMenuItem.Tag, _keyMapper.CapturedKey);
            }
            RebuildMenu();
            _keyboardSettingsMenuControl.Focus();
        }

    }
    /// <summary>
    /// Offers two languages; when the list closes, the highlighted row's tag becomes
    /// SelectedLanguageCode and this control closes.
    /// </summary>
    class LanguageSelectionMenu : Control
    {
        public string SelectedLanguageCode { get; private set; }
        MenuControl _menuControl;
        Menu _menu;

        public override void Initialize()
        {
            // Focusing this control passes focus on to its inner list.
            Focused += (sender, eventArgs) => { _menuControl.Focus(); };
            _menu = new Menu() { Header = "Language" };
            MenuItem english = new MenuItem("English");
            english.Tag = "en-us";
            _menu.Add(english);
            MenuItem french = new MenuItem("Français (BETA)");
            french.Tag = "fr";
            _menu.Add(french);
            _menuControl = new MenuControl();
            _menuControl.Menu = _menu;
            _menuControl.AutoSizeAndCenter();
            _menuControl.Closed += (sender, eventArgs) => 
            {
                // Both rows carry a string tag, so after a close the code is one of those two
                // values.
                SelectedLanguageCode = (string)(_menuControl.CurrentMenuItem.Tag);
                Close();
            };
            AddChildControl(_menuControl);
            base.Initialize();
        }
    }

    /// <summary>
    /// Top-level settings menu; it also owns the shared volume list and a gamepad status line shown
    /// under the menu.
    /// </summary>
    class SettingsMenuControl : Control
    {
        DisplayModeSettingsMenu _displayModeSettingsMenu;



        MenuItem _miDisplay;

        KeyboardSettingsMenu _keyboardSettingsMenu;

        Menu _myMenu;

        MenuControl _menuControl;

        Menu _volumeLevelMenu;
        /// <summary>
        /// Selects which setting the shared volume list edits: true for music, false for sound
        /// effects; set by the row that opened the list.
        /// </summary>
        bool _volumeLevelAdjustingBGM;
        MenuControl _volumeLevelMenuControl;

        MenuItem _miBgmVolume;
        MenuItem _miSfxVolume;

        /// <summary>
        /// Taken from the current user in Focus; every handler that reads or writes settings
        /// depends on Focus having run first.
        /// </summary>
        Settings _settings;

        ConfirmationMenu _confirmationMenu;

        LanguageSelectionMenu _languageMenu;

        /// <summary>
        /// Read only in Initialize, so it must be set before Initialize for the Language row to be
        /// added.
        /// </summary>
        public bool ShowLanguage { get; set; }

        TextSprite _gamepadNotificationSprite;
        public override void Initialize()
        {
            _languageMenu = new LanguageSelectionMenu();
            _languageMenu.Closed += _languageMenu_Closed;
            _languageMenu.Visible = false;
            _languageMenu.Enabled = false;
            AddChildControl(_languageMenu);

            _displayModeSettingsMenu = new DisplayModeSettingsMenu();
            _displayModeSettingsMenu.Closed += _displayModeSettingsMenu_Closed;
            _displayModeSettingsMenu.Visible = false;
            _displayModeSettingsMenu.Enabled = false;
            AddChildControl(_displayModeSettingsMenu);

            _keyboardSettingsMenu = new KeyboardSettingsMenu();
            _keyboardSettingsMenu.Closed += (sender, eventArgs) =>
            {
                _settings.Save();
                _menuControl.Focus();
            };
            _keyboardSettingsMenu.Visible = false;
            _keyboardSettingsMenu.Enabled = false;

            AddChildControl(_keyboardSettingsMenu);

            _confirmationMenu = new ConfirmationMenu(MenuStrings.ReallyRestoreSettings);
            _confirmationMenu.Visible = false;
            _confirmationMenu.Enabled = false;
            _confirmationMenu.Closed += _confirmationMenu_Closed;
            AddChildControl(_confirmationMenu);

            _myMenu = new Menu() { Header = MenuStrings.Settings };





            _miDisplay = new MenuItem(MenuStrings.Display);
            _miDisplay.DoesNotCloseMenu = true;
            _miDisplay.Selected += (sender, eventArgs) =>
            {
                _displayModeSettingsMenu.Focus();
            };
            // In a browser the display row is left out, though the display dialog is still
            // created.
            if (!Bastille.BastilleGame.IsBrowser)
            {
                _myMenu.Add(_miDisplay);
            }
            

            MenuItem miControls = new MenuItem(MenuStrings.KeyboardControls);
            miControls.DoesNotCloseMenu = true;
            miControls.Selected += (sender, eventArgs) =>
            {
                _keyboardSettingsMenu.Focus();
            };
            _myMenu.Add(miControls);


            // The ": 10" caption is replaced with the stored value each time the main menu gains
            // focus.
            _miBgmVolume = new MenuItem(MenuStrings.MusicVolume + ": 10");
            _miBgmVolume.DoesNotCloseMenu = true;
            _miBgmVolume.Selected += _miBgmVolume_Selected;
            _miBgmVolume.Tag = "Music";
            _myMenu.Add(_miBgmVolume);

            _miSfxVolume = new MenuItem(MenuStrings.SoundEffectsVolume + ": 10");
            _miSfxVolume.DoesNotCloseMenu = true;
            // Both volume rows share one handler, which tells them apart by Tag.
            _miSfxVolume.Selected += _miBgmVolume_Selected;
            _miSfxVolume.Tag = "Sfx";
            _myMenu.Add(_miSfxVolume);

            if (ShowLanguage)
            {
                MenuItem miLanguage = new MenuItem(MenuStrings.Language);
                miLanguage.Selected += (sender, eventArgs) =>
                {
                    Bastille.BastilleGame.Instance.SuppressSplashScreen();
                    _languageMenu.Focus();
                };
                miLanguage.DoesNotCloseMenu = true;
                _myMenu.Add(miLanguage);
            }
            MenuItem miRestore = new MenuItem(MenuStrings.RestoreToDefault);
            miRestore.Selected += (sender, eventArgs) =>
            {
                _confirmationMenu.Focus();
            };
            miRestore.DoesNotCloseMenu = true;
            _myMenu.Add(miRestore);

            MenuItem miBack = new MenuItem(MenuStrings.MenuBack);
            _myMenu.Add(miBack);

            _menuControl = new MenuControl();
            _menuControl.Menu = _myMenu;
          
            _menuControl.Closed += (sender, eventArgs) =>
            {
                Close();
            };
            // Each time the main menu gains focus, for example after a submenu closes and
            // refocuses it, the display choice and both volume captions are refreshed from
            // _settings.
            _menuControl.Focused += (sender, eventArgs) =>
            {
                _displayModeSettingsMenu.SetResolutionMode(_settings.ResolutionMode);
                _miBgmVolume.Text = MenuStrings.MusicVolume + ": " + _settings.MusicVolume;
                _miSfxVolume.Text = MenuStrings.SoundEffectsVolume + ": " + _settings.SfxVolume;
            };
            _menuControl.AutoSizeAndCenter();
            AddChildControl(_menuControl);




            _volumeLevelMenu = new Menu() { Header = MenuStrings.Volume };
            // Eleven rows, 0 to 10, each tagged with its int; row index equals volume, so
            // SetCursorPosition(volume) lands on the matching row.
            for (int i = 0; i <= 10; ++i)
            {
                MenuItem mi = new MenuItem(i.ToString());
                mi.Tag = i;
                _volumeLevelMenu.Add(mi);

            }
            _volumeLevelMenuControl = new MenuControl();
            _volumeLevelMenuControl.Menu = _volumeLevelMenu;
            _volumeLevelMenuControl.Menu.Header = MenuStrings.MusicVolume;
            _volumeLevelMenuControl.AutoSizeAndCenter();
            _volumeLevelMenuControl.Closed += _volumeLevelMenuControl_Closed;
            _volumeLevelMenuControl.Focused += _volumeLevelMenuControl_Focused;
            _volumeLevelMenuControl.CursorMoved += _volumeLevelMenuControl_CursorMoved;
            AddChildControl(_volumeLevelMenuControl);

            _gamepadNotificationSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);


            base.Initialize();
        }

        /// <summary>
        /// Stores and saves the chosen language, then calls InitializeScenes; unlike the other
        /// close handlers, it does not refocus the main menu.
        /// </summary>
        void _languageMenu_Closed(object sender, EventArgs e)
        {
            string lang = _languageMenu.SelectedLanguageCode;
            _settings.Language = lang;
            _settings.Save();
            Bastille.BastilleGame.Instance.InitializeScenes();
        }
        /// <summary>
        /// Saves the mode chosen in the display dialog and asks the screen to switch on its next
        /// update before returning focus here.
        /// </summary>
        void _displayModeSettingsMenu_Closed(object sender, EventArgs e)
        {
            _settings.ResolutionMode = _displayModeSettingsMenu.SelectedResolutionMode;
            _settings.Save();
            Bastille.BastilleGame.Screen.ChangeDisplayModeNextUpdate(false);
            _menuControl.Focus();
        }

        /// <summary>
        /// Only acts on OK; the language is noted before defaults are restored, so scenes are
        /// reinitialized only when it actually changed, while the display mode is reapplied either
        /// way.
        /// </summary>
        void _confirmationMenu_Closed(object sender, EventArgs e)
        {
            if (_confirmationMenu.IsOkSelected)
            {
                string lang = _settings.Language;
                _settings.RestoreToDefault();
                _settings.Save();
                if (lang != _settings.Language)
                {
                    Bastille.BastilleGame.Instance.InitializeScenes();
                }
                Bastille.BastilleGame.Screen.ChangeDisplayModeNextUpdate(false);
            }
        }

        /// <summary>
        /// Applies the highlighted volume as the cursor moves, without saving; the Closed handler
        /// saves the final value.
        /// </summary>
        void _volumeLevelMenuControl_CursorMoved(object sender, EventArgs e)
        {
            int selVolume = (int)((sender as MenuControl).CurrentMenuItem.Tag);
            if (_volumeLevelAdjustingBGM)
            {
                _settings.MusicVolume = selVolume;
            }
            else
            {
                _settings.SfxVolume = selVolume;
            }

        }
        /// <summary>
        /// Retitles the shared list and moves the cursor to the current value; for example,
        /// SfxVolume 7 puts it on row 7.
        /// </summary>
        void _volumeLevelMenuControl_Focused(object sender, EventArgs e)
        {
            if(_volumeLevelAdjustingBGM)
            {
                _volumeLevelMenu.Header = MenuStrings.MusicVolume;
                _volumeLevelMenuControl.SetCursorPosition(_settings.MusicVolume);
            }
            else
            {
                _volumeLevelMenu.Header = MenuStrings.SoundEffectsVolume;
                _volumeLevelMenuControl.SetCursorPosition(_settings.SfxVolume);
            }
        }
        /// <summary>
        /// Any tag other than "Music" selects sound effects.
        /// </summary>
        void _miBgmVolume_Selected(object sender, EventArgs e)
        {
            if ((string)((MenuItem)(sender)).Tag == "Music")
            {
                _volumeLevelAdjustingBGM = true;
            }
            else
            {
                _volumeLevelAdjustingBGM = false;
            }
            _volumeLevelMenuControl.Focus();
        }

        /// <summary>
        /// Stores and saves the final highlighted volume, then returns focus to the main menu.
        /// </summary>
        void _volumeLevelMenuControl_Closed(object sender, EventArgs e)
        {
            int selVolume = (int)((sender as MenuControl).CurrentMenuItem.Tag);
            if (_volumeLevelAdjustingBGM)
            {
                _settings.MusicVolume = selVolume;
            }
            else
            {
                _settings.SfxVolume = selVolume;
            }
            _settings.Save();


            _menuControl.Focus();

        }

        /// <summary>
        /// Reads the mode from the sending menu control's highlighted row, then saves it and
        /// schedules the display change like the display dialog's handler.
        /// </summary>
        void _displayModesMenuControl_Closed(object sender, EventArgs e)
        {
            ResolutionModes selMode = (ResolutionModes)((sender as MenuControl).CurrentMenuItem.Tag);
            _settings.ResolutionMode = selMode;
            _settings.Save();
            Bastille.BastilleGame.Screen.ChangeDisplayModeNextUpdate(false);
            _menuControl.Focus();
        }


        /// <summary>
        /// Loads the current user's settings before base.Focus, so handlers triggered by focusing
        /// already see them.
        /// </summary>
        public override void Focus()
        {
            _settings = Bastille.BastilleGame.User.Settings;
            base.Focus();
        }
        public override void Update(GameTime gameTime)
        {
            // The status text and colour are set on every update, and the sprite is re-centred
            // after each change because the text length differs.
            if (MyController.IsGamePadConnected)
            {
                _gamepadNotificationSprite.Text = MenuStrings.XboxControllerConnected;
                _gamepadNotificationSprite.DrawColor = Color.Gold;
            }
            else
            {
                _gamepadNotificationSprite.Text =  MenuStrings.XboxControllerNotConnected;
                _gamepadNotificationSprite.DrawColor = Color.Gray;
            }
            _gamepadNotificationSprite.Center(25);
            // While this control itself holds exclusive focus, rather than one of its children,
            // focus is pushed down to the main menu on each update.
            if (HasExclusiveFocus)
            {

                _menuControl.Focus();
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // The gamepad status shows only while the main menu is fully open and focused, not
            // while a submenu is up.
            if(_menuControl.IsFullyOpen && _menuControl.HasExclusiveFocus)
            {
                _gamepadNotificationSprite.Draw();
            }
            base.Draw(gameTime);
        }
    }
}
