/*
 * Keeps a window's area in tiles and builds the tile sprites for it on the first Draw after the
 * area changes. Each frame it tints those tiles with the active or inactive colour, depending on
 * Enabled.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// A framed box, drawn from window tiles; its colour shows whether it is active.
    /// </summary>
    public class Window : Control
    {
        private static readonly Color DefaultColor = new Color(20, 12, 36);

        private readonly List<Sprite> _tiles = new List<Sprite>();
        private Rectangle _areaInTiles;
        private Color _activeColor = DefaultColor;
        private Color _inactiveColor = DefaultColor;
        private bool _built;

        public void SetDimensions(Rectangle areaInTiles, Color activeColor, Color inactiveColor)
        {
            _activeColor = activeColor;
            _inactiveColor = inactiveColor;
            SetDimensions(areaInTiles);
        }

        public override void SetDimensions(Rectangle areaInTiles)
        {
            _areaInTiles = areaInTiles;
            // Marks the tiles stale so the next Draw rebuilds them for the new area.
            _built = false;
            base.SetDimensions(areaInTiles);
        }

        /// <summary>
        /// Sizes the window in tiles and centers it on the screen.
        /// </summary>
        public void SetSizeCentered(int widthInTiles, int heightInTiles)
        {
            // Integer halving centres the window. When the room and window sizes differ by an odd
            // number of tiles, the spare tile falls on the right or bottom.
            SetDimensions(new Rectangle((Constants.RoomWidthInTiles - widthInTiles) / 2,
                                        (Constants.RoomHeightInTiles - heightInTiles) / 2, widthInTiles, heightInTiles));
        }

        public override void Draw(GameTime gameTime)
        {
            if (!_built)
            {
                _tiles.Clear();
                // Tiles are built in white and tinted below, so a colour change needs no rebuild.
                GraphicsProvider.BuildWindowTiles(_tiles, _areaInTiles, Color.White, 0);
                _built = true;
            }

            var color = Enabled ? _activeColor : _inactiveColor;
            foreach (var tile in _tiles)
            {
                tile.DrawColor = color;
                tile.Draw();
            }
            base.Draw(gameTime);
        }
    }
}
