using TelraNix.Engine;
using TelraNix.Engine.Menus;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors {
    /// <summary>
    /// Displays in-game menu options while the gameplay sim is paused.
    /// </summary>
    class PauseMenu : Control {
        public PauseMenu(ActionScene hostActionScene) {
            HostActionScene = hostActionScene;
            this.MyMenu = BuildPauseMenu(PauseMenuModes.Subregion);
            this.MyMenuNoReturnToHubItem = BuildPauseMenu(PauseMenuModes.Hub);
            this.MyMenuForUserEditing = BuildPauseMenu(PauseMenuModes.UserEditing);

            this.MenuViewer = new MenuViewer();
            this.MenuViewer.Menu = MyMenu;
            this.MenuViewer.CursorStyle = CursorStyles.ChevronWithBrackets;
            this.MenuViewer.SetDimensions(new Rectangle(2, 2, 19, 9));
            this.AddChildControl(this.MenuViewer);
            this.MenuViewer.Closed += new System.EventHandler(MenuViewer_Closed);
            this.MenuViewer.CursorMoved += new System.EventHandler(MenuViewer_CursorMoved);
            this.MenuViewer.ShowBorder = false;
            _currentRoomTextSprite = GraphicsProvider.CreateTextSprite(false);
        }

        public PauseMenuModes CurrentMode { get; set; }

        /// <summary>
        /// Change the subtitle name that appears in the top-right of the pause screen.
        /// </summary>
        /// <param name="text">Text to appear.</param>
        public void SetSubtitleText(string text) {
            _currentRoomTextSprite.Text = text;
            _currentRoomTextSprite.Center(21);
        }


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
            _openEditorSelected = true;
        }

        void MenuViewer_CursorMoved(object sender, System.EventArgs e) {
            SoundEffects.CursorMove.Play();
        }

        void MenuViewer_Closed(object sender, System.EventArgs e) {
            this.Close();
        }

        public override void Focus() {
            switch(this.CurrentMode) {
                case PauseMenuModes.IntroLevel:
                    MenuViewer.Menu = MyMenuNoReturnToHubItem;
                    break;
                case PauseMenuModes.Hub:
                    MenuViewer.Menu = MyMenuNoReturnToHubItem;
                    break;
                case PauseMenuModes.Subregion:
                    MenuViewer.Menu = MyMenu;
                    break;
                case PauseMenuModes.UserEditing:
                    MenuViewer.Menu = MyMenuForUserEditing;
                    break;
            }

            MenuViewer.Focus();
            base.Focus();
        }

        void _saveTempItem_Selected(object sender, System.EventArgs e) {
            HostActionScene.SaveGame();
        }

        void _returnToHubItem_Selected(object sender, System.EventArgs e) {
            HostActionScene.SetNextRegion(RegionTypes.MainHub);
        }

        void controlsItem_Selected(object sender, System.EventArgs e) {
            DebugHud.Log("Coming soon! Controls quick reference.");
        }

        public override void Close() {
            if(_quitGameSelected) {
                _quitGameSelected = false;
                HostActionScene.QuitGame();
            }
            else if(_openEditorSelected) {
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
            HostActionScene.KillPlayer();
        }

        void quitItem_Selected(object sender, System.EventArgs e) {
            SoundEffects.CursorSelect.Play();
            _quitGameSelected = true;
        }

        private readonly Menu MyMenu;
        private readonly Menu MyMenuNoReturnToHubItem;
        private readonly Menu MyMenuForUserEditing;
        private readonly MenuViewer MenuViewer;
        private readonly ActionScene HostActionScene;

        private bool _quitGameSelected, _openEditorSelected, _skipToNextRoomSelected;
        private TextSprite _currentRoomTextSprite;

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime) {
            _currentRoomTextSprite.Draw();
            base.Draw(gameTime);
        }
    }
}
