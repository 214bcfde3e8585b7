/*
 * Runs the in-game pause menu and passes the player's choices back to the action scene. The
 * constructor builds three menu variants once and hosts a single MenuControl child. Focus picks
 * the variant for CurrentMode and clears the quit flag, and the item handlers either call the host
 * scene directly or set flags. Closing the MenuControl closes this control, and Close acts on a
 * pending editor request before hiding. QuitGameSelected is left for the caller to read after the
 * menu closes.
 */
using TelraNix.Bastille.Action;
using TelraNix.Bastille.Controls;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors {
    /// <summary>
    /// Displays in-game menu options while the gameplay sim is paused.
    /// </summary>
    class PauseMenu : Control {
        public PauseMenu(ActionScene hostActionScene) {
            HostActionScene = hostActionScene;
            // All three variants are built up front, so Focus only swaps which one the shared
            // MenuControl shows.
            this.MyMenu = BuildPauseMenu(PauseMenuModes.Subregion);
            this.MyMenuNoReturnToHubItem = BuildPauseMenu(PauseMenuModes.Hub);
            this.MyMenuForUserEditing = BuildPauseMenu(PauseMenuModes.UserEditing);

            this.MenuControl = new MenuControl();
            this.MenuControl.Menu = MyMenu;
            this.MenuControl.CursorStyle = CursorStyles.Flame;
            this.MenuControl.SetDimensions(new Rectangle(2, 2, 19, 9));
            this.AddChildControl(this.MenuControl);
            // Closing the inner menu routes through MenuControl_Closed to this control's Close, so
            // any deferred choice runs at that point.
            this.MenuControl.Closed += new System.EventHandler(MenuControl_Closed);
            this.MenuControl.CursorMoved += new System.EventHandler(MenuControl_CursorMoved);
            this.MenuControl.ShowBorder = false;
            _currentRoomTextSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
        }

        public PauseMenuModes CurrentMode { get; set; }

        /// <summary>
        /// The player chose to quit to the title; read once the menu has closed.
        /// </summary>
        public bool QuitGameSelected { get { return _quitGameSelected; } }

        /// <summary>
        /// Change the subtitle name that appears in the top-right of the pause screen.
        /// </summary>
        /// <param name="text">Text to appear.</param>
        public void SetSubtitleText(string text) {
            _currentRoomTextSprite.Text = text;
            _currentRoomTextSprite.Center(21);
        }


        /// <summary>
        /// Every variant starts with Keep trying, which has no Selected handler, followed by
        /// Restart room, and ends with Quit to Title. Subregion adds the hub return and Save Game.
        /// Hub adds only Save Game. UserEditing adds Back to Editor and leaves out Save Game.
        /// </summary>
        private Menu BuildPauseMenu(PauseMenuModes mode) {
            Menu myMenu = new Menu();
            myMenu.Header = "You cannot escape, Goat. Give up.";

            MenuItem keepTryingItem = new MenuItem("Keep trying");
            myMenu.Add(keepTryingItem);

            MenuItem suicideItem = new MenuItem("Restart room ([)");
            suicideItem.Selected += new System.EventHandler(_suicideItem_Selected);
            myMenu.Add(suicideItem);

            if(mode == PauseMenuModes.Subregion) {
                MenuItem returnToHubItem = new MenuItem("Back to The Gathering Place");
                returnToHubItem.Selected += new System.EventHandler(_returnToHubItem_Selected);
                myMenu.Add(returnToHubItem);
            }
            else if(mode == PauseMenuModes.UserEditing) {
                MenuItem backToEditorItem = new MenuItem("Back to Editor (^+_)");
                backToEditorItem.Selected += new System.EventHandler(backToEditorItem_Selected);
                myMenu.Add(backToEditorItem);
            }

            if(mode != PauseMenuModes.UserEditing) {
                MenuItem saveTempItem = new MenuItem("Save Game");
                saveTempItem.Selected += new System.EventHandler(_saveTempItem_Selected);
                myMenu.Add(saveTempItem);
            }

            MenuItem quitItem = new MenuItem("Quit to Title");
            quitItem.Selected += new System.EventHandler(quitItem_Selected);
            myMenu.Add(quitItem);

            return myMenu;
        }

        private void skipItem_Selected(object sender, System.EventArgs e) {
            _skipToNextRoomSelected = true;
            
        }

        private void backToEditorItem_Selected(object sender, System.EventArgs e) {
            // This only records the request; the editor opens in Close once the menu has shut.
            _openEditorSelected = true;
        }

        void MenuControl_CursorMoved(object sender, System.EventArgs e) {
            SoundEffects.CursorMove.Play();
        }

        void MenuControl_Closed(object sender, System.EventArgs e) {
            this.Close();
        }

        public override void Focus() {
            // Clearing the quit flag here keeps a quit choice from an earlier pause from being
            // read again.
            _quitGameSelected = false;
            switch(this.CurrentMode) {
                // IntroLevel has no variant of its own and shares the Hub menu, which lacks the
                // item for returning to the hub.
                case PauseMenuModes.IntroLevel:
                    MenuControl.Menu = MyMenuNoReturnToHubItem;
                    break;
                case PauseMenuModes.Hub:
                    MenuControl.Menu = MyMenuNoReturnToHubItem;
                    break;
                case PauseMenuModes.Subregion:
                    MenuControl.Menu = MyMenu;
                    break;
                case PauseMenuModes.UserEditing:
                    MenuControl.Menu = MyMenuForUserEditing;
                    break;
            }

            MenuControl.Focus();
            base.Focus();
        }

        void _saveTempItem_Selected(object sender, System.EventArgs e) {
            // Saving goes straight to the host scene's game state, with no flag involved.
            HostActionScene.GameState.SaveGame();
        }

        void _returnToHubItem_Selected(object sender, System.EventArgs e) {
            HostActionScene.ReturnToHub();
        }

        void controlsItem_Selected(object sender, System.EventArgs e) {
            DebugHud.Log("Coming soon! Controls quick reference.");
        }

        public override void Close() {
            // The flag is cleared before OpenEditor so that a later Close does not open the editor
            // again.
            if(_openEditorSelected) {
                _openEditorSelected = false;
                HostActionScene.OpenEditor();
            }
            else if(_skipToNextRoomSelected) {
                _skipToNextRoomSelected = false;
                HostActionScene.GoToNextRoom();
            }
            this.Visible = false;
            base.Close();
        }

        void _suicideItem_Selected(object sender, System.EventArgs e) {
            // Restarting the room is done by killing the player in the host scene.
            HostActionScene.KillPlayer();
        }

        void quitItem_Selected(object sender, System.EventArgs e) {
            SoundEffects.CursorSelect.Play();
            // Quitting is not acted on here; this only sets the flag that QuitGameSelected
            // exposes.
            _quitGameSelected = true;
        }

        private readonly Menu MyMenu;
        private readonly Menu MyMenuNoReturnToHubItem;
        private readonly Menu MyMenuForUserEditing;
        private readonly MenuControl MenuControl;
        private readonly ActionScene HostActionScene;

        private bool _quitGameSelected, _openEditorSelected, _skipToNextRoomSelected;
        private TextSprite _currentRoomTextSprite;

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime) {
            _currentRoomTextSprite.Draw();
            base.Draw(gameTime);
        }
    }
}
