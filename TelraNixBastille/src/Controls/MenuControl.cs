using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// Shows a menu with a cursor: up and down move it, OK picks the item (and closes the menu
    /// unless the item or the menu says otherwise), Back closes it unless it cannot be closed.
    /// </summary>
    public class MenuControl : Control
    {
        private const int ItemHeight = 16;
        private const int ItemsTop = 32;
        private const int OpenTime = 8;

        private static readonly Color WindowColor = new Color(20, 12, 36);
        private static readonly Color HeaderColor = Color.Gold;

        private Menu _menu;
        private int _cursor;
        private int _openTimer;
        private bool _inputReady;

        public MenuControl()
        {
            ShowBorder = true;
            CursorStyle = CursorStyles.SolidSquare;
        }

        public event EventHandler CursorMoved;

        public Menu Menu
        {
            get { return _menu; }
            set
            {
                _menu = value;
                // Resetting to the first item keeps the cursor from pointing past the end of a
                // shorter menu.
                _cursor = 0;
            }
        }

        public MenuItem CurrentMenuItem
        {
            // Null when there is no menu or it has no items.
            get { return _menu == null || _menu.Length == 0 ? null : _menu[_cursor]; }
        }

        /// <summary>
        /// The menu stays open whatever is picked, and Back does not close it.
        /// </summary>
        public bool CannotBeClosed { get; set; }

        /// <summary>
        /// Draws the window behind the items; without it the items are centered on the screen.
        /// </summary>
        public bool ShowBorder { get; set; }

        public CursorStyles CursorStyle { get; set; }

        /// <summary>
        /// The opening animation has finished.
        /// </summary>
        public bool IsFullyOpen
        {
            get { return Visible && _openTimer >= OpenTime; }
        }

        public void SetCursorPosition(int position)
        {
            // Positions outside the menu are ignored and the cursor stays where it was.
            if (_menu != null && position >= 0 && position < _menu.Length)
                _cursor = position;
        }

        public void AutoSizeAndCenter()
        {
            AutoSizeAndCenter(0);
        }

        /// <summary>
        /// Sizes the window to the header and items, with extra tiles of width, and centers it.
        /// </summary>
        public void AutoSizeAndCenter(int extraWidthInTiles)
        {
            // Needs Menu to be set.
            int widestText = GraphicsProvider.GetStringWidthInPixels(_menu.Header, Fonts.Vinque);
            foreach (var item in _menu.Items)
                widestText = Math.Max(widestText, GraphicsProvider.GetStringWidthInPixels(item.Text, Fonts.Vinque));

            // Text width is rounded up to whole 16-pixel tiles, plus 3 tiles. A 70-pixel item
            // gives 5 + 3 = 8 tiles. Height is one row per item plus 3, since items start 32
            // pixels (two rows) below the top.
            int widthInTiles = (widestText + 15) / 16 + 3 + extraWidthInTiles;
            int heightInTiles = _menu.Length + 3;
            // Integer division: an odd leftover tile goes to the right or bottom.
            SetDimensions(new Rectangle((Constants.RoomWidthInTiles - widthInTiles) / 2,
                                        (Constants.RoomHeightInTiles - heightInTiles) / 2, widthInTiles, heightInTiles));
        }

        /// <summary>
        /// Opens the menu; it takes input from the next frame on, so that the key that opened it
        /// does not also pick or close it.
        /// </summary>
        public override void Focus()
        {
            // The opening animation restarts only when the menu was hidden. Refocusing a visible
            // menu does not replay it.
            if (!Visible)
                _openTimer = 0;
            _inputReady = false;
            base.Focus();
        }

        public override void HandleInput()
        {
            if (_menu == null || _menu.Length == 0 || !_inputReady)
                return;

            var direction = MyController.Cursor.InputNewY;
            if (direction == Directions.Up || direction == Directions.Down)
            {
                // Adding Length - 1 steps up without going negative. With 4 items, Up from item 0
                // gives item 3, and Down from item 3 gives item 0.
                _cursor = (_cursor + (direction == Directions.Up ? _menu.Length - 1 : 1)) % _menu.Length;
                if (CursorMoved != null)
                    CursorMoved(this, EventArgs.Empty);
            }
            else if (MyController.IsActionSet(PlayerActions.OK))
            {
                var item = CurrentMenuItem;
                // Handlers run before the menu closes.
                item.Select();
                if (!item.DoesNotCloseMenu && !CannotBeClosed)
                    Close();
            }
            else if (MyController.IsActionSet(PlayerActions.Back) && !CannotBeClosed)
            {
                Close();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Input is taken only after an Update has run since Focus cleared this flag.
            _inputReady = true;
            // The counter stops at OpenTime, so IsFullyOpen turns true after 8 Updates.
            if (_openTimer < OpenTime)
                _openTimer++;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (_menu == null)
                return;

            if (ShowBorder)
                GraphicsProvider.DrawSolidRectangle(MyArea, WindowColor, SpriteLayers.UIBackdrop);

            if (!string.IsNullOrEmpty(_menu.Header))
                GraphicsProvider.DrawString(_menu.Header, Fonts.Vinque, 0, TopLeftPosition.Y + 12, true, HeaderColor, true);

            for (int i = 0; i < _menu.Length; i++)
            {
                int y = TopLeftPosition.Y + ItemsTop + i * ItemHeight;
                string text = _menu[i].Text;
                // Without a border each item is centered by its own width. So x differs per item,
                // and the cursor follows its item.
                int x = ShowBorder ? TopLeftPosition.X + 24 : (GraphicsProvider.WidthInPixels - GraphicsProvider.GetStringWidthInPixels(text, Fonts.Vinque)) / 2;
                GraphicsProvider.DrawString(text, Fonts.Vinque, x, y, true, i == _cursor ? Color.White : Color.Gray, false);

                // The cursor sprite shows only while the menu has focus, 16 pixels left of the
                // text and 4 above it.
                if (i == _cursor && HasFocus)
                {
                    var cursor = GraphicsProvider.CreateParticle(new TileIndex((int)CursorStyle, 10));
                    cursor.DrawPosition = new Point(x - 16, y - 4);
                    cursor.Layer = SpriteLayers.UICursor;
                    cursor.Draw();
                }
            }
            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// A yes/no question; IsOkSelected tells the answer once it has closed.
    /// </summary>
    public class ConfirmationMenu : MenuControl
    {
        public ConfirmationMenu(string question)
        {
            var menu = new Menu { Header = question };
            var yes = new MenuItem("OK");
            // Only OK sets the flag. Cancel and Back both leave it false.
            yes.Selected += (sender, e) => IsOkSelected = true;
            menu.Add(yes);
            menu.Add(new MenuItem("Cancel"));
            Menu = menu;
        }

        public bool IsOkSelected { get; private set; }

        public override void Focus()
        {
            // Cleared on every opening so an earlier answer does not carry over.
            IsOkSelected = false;
            // Each opening starts on Cancel.
            SetCursorPosition(1);
            AutoSizeAndCenter();
            base.Focus();
        }
    }
}
