/*
 * Draws one region's rooms as a horizontal strip of tile cells after a text label, each cell
 * showing its room ID, with one cell drawn in swapped colors as the highlight. SetRegion must
 * supply a region before Draw shows anything, and TryHighlight moves the highlight that
 * CurrentRegionPosition and CurrentRoomID report.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.LevelData;

namespace TelraNix.Bastille.Editor
{
    internal class RoomStripControl : Control
    {
        /// <summary>
        /// Pixel gap between the strip's left edge and the first room cell, leaving room for the
        /// label.
        /// </summary>
        public static readonly int RoomSpriteOffsetX = 34;

        /// <summary>
        /// Normal cells use blue behind white text; the highlighted cell swaps the two.
        /// </summary>
        private static readonly Color BackgroundColor = new Color(0, 0, 255);
        private static readonly Color ForegroundColor = new Color(255, 255, 255);

        public readonly RegionTypes RegionType;
        public RegionDef MyRegion { get; private set; }

        private Sprite _roomSprite;
        private TextSprite _labelSprite;
        private TextSprite _roomIDSprite;
        /// <summary>
        /// -1 means no cell is highlighted until TryHighlight is called.
        /// </summary>
        private int _highlightPosition = -1;

        public RoomStripControl(RegionTypes regionType)
        {
            RegionType = regionType;
        }

        public void SetRegion(RegionDef region)
        {
            MyRegion = region;
        }

        public int HighlightPosition { get { return _highlightPosition; } }

        public void TryHighlight(int index)
        {
            // Clamps the index to the region length: with 5 rooms, index 9 becomes 5, one past the
            // last drawn cell, so no cell shows highlighted; negative values pass through
            // unchanged.
            _highlightPosition = Math.Min(index, MyRegion.Length);
        }

        public int CurrentRegionPosition { get { return _highlightPosition; } }
        /// <summary>
        /// Looks up the room ID at the highlight position through the region.
        /// </summary>
        public int CurrentRoomID { get { return MyRegion.GetRoomAt(_highlightPosition); } }

        public override void Initialize()
        {
            _roomSprite = GraphicsProvider.CreateParticle(new TileIndex(13, 0));
            _roomSprite.Layer = SpriteLayers.UIGraphics;
            _labelSprite = GraphicsProvider.CreateTextSprite(Fonts.TinyFont);
            _labelSprite.Layer = SpriteLayers.UIText;
            _labelSprite.Text = RegionSelectorMenu.GetRegionTypePrefix(RegionType);
            // The label's position is fixed here, so it does not follow later changes to
            // TopLeftPosition.
            _labelSprite.DrawPosition = TopLeftPosition;
            _roomIDSprite = GraphicsProvider.CreateTextSprite(Fonts.TinyFont);
            _roomIDSprite.Layer = SpriteLayers.UIText;
            base.Initialize();
        }

        public override void Draw(GameTime gameTime)
        {
            if (this.MyRegion != null)
            {
                _labelSprite.Draw();
                for (int i = 0; i < MyRegion.Length; i++)
                {
                    // One room sprite and one text sprite are reused for every cell, so their
                    // colors and positions are reset on each iteration.
                    if (_highlightPosition == i)
                    {
                        _roomIDSprite.DrawColor = BackgroundColor;
                        _roomSprite.DrawColor = ForegroundColor;
                    }
                    else
                    {
                        _roomIDSprite.DrawColor = ForegroundColor;
                        _roomSprite.DrawColor = BackgroundColor;
                    }
                    // Cells are 16 pixels apart: cell 2 sits at TopLeftPosition.X + 34 + 32.
                    _roomSprite.DrawPosition = new Point(TopLeftPosition.X + RoomSpriteOffsetX + i * 16, TopLeftPosition.Y);
                    _roomSprite.Draw();
                    int id = MyRegion.GetRoomAt(i);
                    // The "##" format prints no leading zeros: ID 7 gives "7", 12 gives "12" and 0
                    // gives an empty string.
                    _roomIDSprite.Text = string.Format("{0:##}", id);
                    _roomIDSprite.DrawPosition = new Point(_roomSprite.DrawPosition.X + 1, _roomSprite.DrawPosition.Y);
                    _roomIDSprite.Draw();
                }
            }
            base.Draw(gameTime);
        }
    }
}
