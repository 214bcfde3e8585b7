/*
 * Ends a room played on its own by showing its time and deaths above a four-option menu. Each
 * option carries a string tag. Picking an option stores that tag in SelectedOption, and when the
 * menu closes this control closes too, so the owner reads the choice after Closed. Focus clears
 * the previous choice, re-centres the menu and puts the cursor on its first item.
 */
using System;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Controls;

namespace TelraNix.Bastille.Action
{
    /// <summary>
    /// Shown when a room played alone is beaten: its time and deaths, and what to do next
    /// (SelectedOption: Replay, BrowseCustomLevels, Editor, or Title).
    /// </summary>
    class SingleRoomStatsMenu : Control
    {
        private readonly MenuControl _menuControl = new MenuControl();

        public SingleRoomStatsMenu()
        {
            var menu = new Menu { Header = "Room complete!" };
            AddOption(menu, "Replay", "Replay");
            AddOption(menu, "Browse custom levels", "BrowseCustomLevels");
            AddOption(menu, "Editor", "Editor");
            AddOption(menu, "Back to title", "Title");
            _menuControl.Menu = menu;
            _menuControl.CursorMoved += (sender, e) => SoundEffects.CursorMove.Play();
            // This relays the menu's closing as this control's own Close, which hides it.
            _menuControl.Closed += (sender, e) => Close();
            AddChildControl(_menuControl);
            Visible = false;
        }

        public GameState MyGameState { get; set; }

        public string SelectedOption { get; private set; }

        private void AddOption(Menu menu, string text, string option)
        {
            var item = new MenuItem(text) { Tag = option };
            item.Selected += (sender, e) =>
            {
                // Each item's Tag is the string given to AddOption, so the cast holds.
                SelectedOption = (string)((MenuItem)sender).Tag;
                SoundEffects.CursorSelect.Play();
            };
            menu.Add(item);
        }

        public override void Focus()
        {
            SelectedOption = null;
            _menuControl.AutoSizeAndCenter();
            _menuControl.SetCursorPosition(0);
            // The base Focus shows this control, enables it and chains it to its parent first. The
            // menu then becomes its focused child, so input reaches the menu.
            base.Focus();
            _menuControl.Focus();
        }

        public override void Close()
        {
            // Control.Close leaves a control visible, so the menu hides itself here.
            Visible = false;
            base.Close();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (MyGameState != null)
            {
                GraphicsProvider.DrawString("Time: " + MyGameState.TotalTimeString, Fonts.Vinque, 0,
                    _menuControl.TopLeftPosition.Y - 28, true, Color.White, true);
                GraphicsProvider.DrawString("Deaths: " + MyGameState.TotalDeathCount, Fonts.Vinque, 0,
                    _menuControl.TopLeftPosition.Y - 16, true, Color.White, true);
            }
        }
    }
}
