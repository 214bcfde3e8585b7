using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille
{
    /// <summary>
    /// Maps the game's fixed-size image onto the window: applies the display mode of the settings
    /// and gives the area and scale the image is drawn at.
    /// </summary>
    public class Screen
    {
        private readonly Game _game;
        private readonly GraphicsDeviceManager _graphics;
        private int _sourceWidth;
        private int _sourceHeight;
        /// <summary>
        /// This starts true so the first Update applies the display mode even if nothing asks for
        /// it.
        /// </summary>
        private bool _changePending = true;

        public Screen(Game game, GraphicsDeviceManager graphics, int widthInTiles, int heightInTiles)
        {
            _game = game;
            _graphics = graphics;
            SetDimensions(widthInTiles, heightInTiles, false);
        }

        /// <summary>
        /// Where the image lands on the back buffer.
        /// </summary>
        public Rectangle ExpandedViewportArea { get; private set; }

        /// <summary>
        /// Screen pixels per image pixel.
        /// </summary>
        public float PixelScale { get; private set; }

        /// <summary>
        /// Part of the display mode's size the image is drawn at (smaller for the title menu's Screen Size).
        /// </summary>
        public float SizeRatio { get; set; } = 1f;

        /// <summary>
        /// Sets the size of the image in tiles (the room, or the larger editor view).
        /// </summary>
        public void SetDimensions(int widthInTiles, int heightInTiles, bool applyNow)
        {
            _sourceWidth = widthInTiles * Constants.TileSize;
            _sourceHeight = heightInTiles * Constants.TileSize;
            ChangeDisplayModeNextUpdate(applyNow);
        }

        /// <summary>
        /// Applies the settings' display mode on the next Update, or at once.
        /// </summary>
        public void ChangeDisplayModeNextUpdate(bool applyNow)
        {
            _changePending = true;
            if (applyNow)
                Update();
        }

        public void Update()
        {
            if (!_changePending)
                return;
            _changePending = false;

            // Before a user is loaded there are no settings, so Windowed is used.
            var mode = BastilleGame.User == null ? ResolutionModes.Windowed : BastilleGame.User.Settings.ResolutionMode;
            bool fullscreen = mode == ResolutionModes.FullscreenFramed || mode == ResolutionModes.FullscreenExpanded;

            if (fullscreen)
            {
                // A borderless window over the whole display.
                var display = _graphics.GraphicsDevice.Adapter.CurrentDisplayMode;
                _graphics.PreferredBackBufferWidth = display.Width;
                _graphics.PreferredBackBufferHeight = display.Height;
                // This is the largest scale that fits both axes. For example, a 1920x1080 display
                // and a 512x288 image give 3.75. Framed rounds down to a whole number that is at
                // least 1, giving 3. Expanded keeps 3.75.
                float fit = Math.Min((float)display.Width / _sourceWidth, (float)display.Height / _sourceHeight);
                PixelScale = mode == ResolutionModes.FullscreenFramed ? Math.Max(1f, (float)Math.Floor(fit)) : fit;
            }
            else
            {
                PixelScale = mode == ResolutionModes.Windowed ? Constants.ScaleFactorFull : Constants.ScaleFactorReduced;
                // The window size always comes from the room size. A larger image, such as the
                // editor view, gets a smaller scale below instead of a bigger window. For example,
                // an image twice the room's width halves the scale.
                _graphics.PreferredBackBufferWidth = (int)(Constants.RoomWidthInPixels * PixelScale);
                _graphics.PreferredBackBufferHeight = (int)(Constants.RoomHeightInPixels * PixelScale);
                PixelScale = Math.Min(PixelScale * Constants.RoomWidthInPixels / _sourceWidth,
                                      PixelScale * Constants.RoomHeightInPixels / _sourceHeight);
            }
            // SizeRatio shrinks the image only; the back buffer keeps its size, and the image is
            // centred in it.
            PixelScale *= SizeRatio;
            _game.Window.IsBorderless = fullscreen;
            _graphics.ApplyChanges();
            // The position is set after ApplyChanges, once the borderless window has taken the
            // display's size.
            if (fullscreen)
                _game.Window.Position = Point.Zero;

            // Casting truncates, so the drawn size can be up to one pixel short of source times
            // scale.
            int width = (int)(_sourceWidth * PixelScale);
            int height = (int)(_sourceHeight * PixelScale);
            // Centred on the back buffer. An odd leftover pixel goes to the right and bottom.
            ExpandedViewportArea = new Rectangle((_graphics.PreferredBackBufferWidth - width) / 2,
                                                 (_graphics.PreferredBackBufferHeight - height) / 2, width, height);
        }
    }
}
