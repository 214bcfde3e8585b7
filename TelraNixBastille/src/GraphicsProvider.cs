/*
 * Loads the sprite, creature, particle and button sheets, one texture per tileset, a 16 by 16
 * white texture and two fonts built from glyph sheets, then makes sprites and text from them.
 * Every draw call goes into the SpriteBatch set from outside, and each SpriteLayers value is
 * turned into a depth through ToFloat. Text is cleaned by ScrubText before it is measured or
 * drawn, so widths match what appears. LoadContent must run before any sprite or text is made.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Bastille
{
    /// <summary>
    /// Knows the sheets, tilesets and fonts, makes sprites and text from them and draws into the
    /// one sprite batch of a frame, converting SpriteLayers into depths.
    /// </summary>
    public class GraphicsProvider : IGraphicsService
    {
        #region Fields

        /// <summary>
        /// The fonts hold characters 32 to 255 in 16 columns: 224 glyphs, so (255 - 32) / 16 + 1 =
        /// 14 rows.
        /// </summary>
        private const int FirstGlyph = 32;
        private const int LastGlyph = 255;
        private const int GlyphColumns = 16;

        // The controller buttons that have an icon, in the order of the icon sheet.
        private static readonly Buttons[] ButtonIconOrder =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftTrigger, Buttons.RightTrigger,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.Back, Buttons.Start, Buttons.LeftStick,
            Buttons.RightStick, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        /// <summary>
        /// Tilesets missing from this table get black from GetBackgroundColorForTileset.
        /// </summary>
        private static readonly Dictionary<TileSets, Color> BackgroundColorTable = new Dictionary<TileSets, Color>
        {
            { TileSets.Prison, new Color(43, 18, 21) },
            { TileSets.BakedEarth, new Color(11, 20, 49) },
            { TileSets.GreenCavern, new Color(22, 22, 14) },
            { TileSets.Amethyst, new Color(26, 26, 26) },
            { TileSets.CrimsonPit, new Color(0, 0, 0) },
            { TileSets.GrayStone, new Color(41, 19, 15) },
            { TileSets.FrostCavern, new Color(15, 15, 50) },
            { TileSets.BlueEarth, new Color(34, 12, 29) },
            { TileSets.CityOfGold, new Color(40, 30, 8) },
            { TileSets.Overgrowth, new Color(10, 28, 12) },
            { TileSets.JadeTemple, new Color(8, 30, 26) },
        };

        private Game _game;
        private Texture2D _spriteSheet;
        private Texture2D _creatureSheet;
        private Texture2D _particleSheet;
        private Texture2D _buttonSheet;
        private Texture2D _whiteTexture;
        /// <summary>
        /// One texture per TileSets value below TOTAL; LoadContent loads each one by the enum's
        /// name.
        /// </summary>
        private readonly Texture2D[] _tileSets = new Texture2D[(int)TileSets.TOTAL];
        private SpriteFont _vinque;
        private SpriteFont _tinyFont;

        #endregion

        public GraphicsProvider(int widthInPixels, int heightInPixels)
        {
            WidthInPixels = widthInPixels;
            HeightInPixels = heightInPixels;
        }

        #region Properties

        public SpriteBatch SpriteBatch { get; set; }

        public int WidthInPixels { get; private set; }

        public int HeightInPixels { get; private set; }

        /// <summary>
        /// The region tileset CreateRegionTile draws from.
        /// </summary>
        public int TileSetID { get; set; }

        /// <summary>
        /// Each read gives a new sprite on the white texture, so callers can set colour and
        /// position without affecting one another.
        /// </summary>
        public Sprite WhiteTile
        {
            get { return new Sprite(this, _whiteTexture, new TileIndex(0, 0)); }
        }

        #endregion

        #region Content

        public void LoadContent(Game game)
        {
            _game = game;
            _spriteSheet = LoadTexture("Graphics/Sprites");
            _creatureSheet = LoadTexture("Graphics/Creatures");
            _particleSheet = LoadTexture("Graphics/Particles");
            _buttonSheet = LoadTexture("Graphics/Buttons");
            for (int i = 0; i < _tileSets.Length; i++)
                _tileSets[i] = LoadTexture("Graphics/Tilesets/" + (TileSets)i);

            // A plain white texture; DrawSolidRectangle stretches and tints it, and
            // BuildWindowTiles makes its tiles from it.
            _whiteTexture = new Texture2D(game.GraphicsDevice, 16, 16);
            var white = new Color[16 * 16];
            for (int i = 0; i < white.Length; i++)
                white[i] = Color.White;
            _whiteTexture.SetData(white);

            _vinque = BuildFont(LoadTexture("Graphics/Vinque"));
            _tinyFont = BuildFont(LoadTexture("Graphics/TinyFont"));
        }

        public Texture2D LoadTexture(string assetName)
        {
            return _game.Content.Load<Texture2D>(assetName);
        }

        /// <summary>
        /// A font from a glyph sheet of 16 columns of equal cells, characters 32 to 255 in order.
        /// </summary>
        private static SpriteFont BuildFont(Texture2D glyphSheet)
        {
            // The sheet is split into equal cells: width over 16 columns, height over 14 rows.
            int cellWidth = glyphSheet.Width / GlyphColumns;
            int cellHeight = glyphSheet.Height / ((LastGlyph - FirstGlyph) / GlyphColumns + 1);

            var glyphs = new List<Rectangle>();
            var cropping = new List<Rectangle>();
            var characters = new List<char>();
            var kerning = new List<Vector3>();
            for (int c = FirstGlyph; c <= LastGlyph; c++)
            {
                int i = c - FirstGlyph;
                // Glyph i sits at column i % 16 and row i / 16; for example 'A' (65) gives i = 33,
                // so column 1 and row 2, at x = cellWidth and y = 2 * cellHeight.
                glyphs.Add(new Rectangle(i % GlyphColumns * cellWidth, i / GlyphColumns * cellHeight, cellWidth, cellHeight));
                cropping.Add(new Rectangle(0, 0, cellWidth, cellHeight));
                characters.Add((char)c);
                // Zero bearings and a full cell width make every character advance by the same
                // amount, so the font is monospaced; '?' stands in for characters the font lacks.
                kerning.Add(new Vector3(0, cellWidth, 0));
            }
            return new SpriteFont(glyphSheet, glyphs, cropping, characters, cellHeight, 0, kerning, '?');
        }

        private SpriteFont GetFont(Fonts font)
        {
            // Every Fonts value other than TinyFont gives the Vinque font.
            return font == Fonts.TinyFont ? _tinyFont : _vinque;
        }

        #endregion

        #region Sprites

        public Sprite CreateSprite(TileIndex index)
        {
            return new Sprite(this, _spriteSheet, index);
        }

        public Sprite CreateCreatureSprite(TileIndex index)
        {
            return new Sprite(this, _creatureSheet, index);
        }

        public Sprite CreateParticle(TileIndex tileIndex)
        {
            return new Sprite(this, _particleSheet, tileIndex);
        }

        public Sprite CreateRegionTile(int x, int y)
        {
            // TileSetID picks the tileset texture, so it must be set to a value from 0 to
            // TileSets.TOTAL - 1 before tiles are made.
            return new Sprite(this, _tileSets[TileSetID], new TileIndex(x, y));
        }

        public Sprite CreateButtonIcon(Buttons button)
        {
            // The button's index in ButtonIconOrder is its column on the button sheet; a button
            // that is not listed gets column 0.
            int index = System.Array.IndexOf(ButtonIconOrder, button);
            return new Sprite(this, _buttonSheet, new TileIndex(index < 0 ? 0 : index, 0));
        }

        /// <summary>
        /// Fills the list with one tile sprite per cell of the area, every horizontalLineInterval-th
        /// row a lighter line.
        /// </summary>
        public void BuildWindowTiles(List<Sprite> listToCreate, Rectangle areaInTiles, Color drawColor, int horizontalLineInterval)
        {
            for (int y = 0; y < areaInTiles.Height; y++)
            {
                // Rows are counted from 0 and row 0 is never a line; with an interval of 3, rows
                // 3, 6, 9 and so on are drawn lighter, and an interval of 0 or less gives no
                // lines.
                bool line = horizontalLineInterval > 0 && y > 0 && y % horizontalLineInterval == 0;
                for (int x = 0; x < areaInTiles.Width; x++)
                {
                    var tile = WhiteTile;
                    // Tile coordinates become pixels at 16 per tile; tiles are appended to the
                    // list, which is not cleared first.
                    tile.DrawPosition = new Point((areaInTiles.X + x) * 16, (areaInTiles.Y + y) * 16);
                    // Line rows use the colour a quarter of the way toward white.
                    tile.DrawColor = line ? Color.Lerp(drawColor, Color.White, 0.25f) : drawColor;
                    tile.Layer = SpriteLayers.UIBackdrop;
                    listToCreate.Add(tile);
                }
            }
        }

        public Color GetBackgroundColorForTileset(TileSets tileset)
        {
            Color color;
            return BackgroundColorTable.TryGetValue(tileset, out color) ? color : Color.Black;
        }

        #endregion

        #region Drawing

        public void DrawTexture(Texture2D texture, Point position, SpriteLayers layer)
        {
            SpriteBatch.Draw(texture, new Vector2(position.X, position.Y), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, layer.ToFloat());
        }

        public void DrawSolidRectangle(Rectangle rect, Color drawColor, SpriteLayers layer)
        {
            SpriteBatch.Draw(_whiteTexture, rect, null, drawColor, 0f, Vector2.Zero, SpriteEffects.None, layer.ToFloat());
        }

        public void DrawString(string text, Point tilePosition)
        {
            // Tile positions for this overload are in 8-pixel steps, so (2, 3) draws at pixel (16,
            // 24).
            DrawString(text, Fonts.Vinque, tilePosition.X * 8, tilePosition.Y * 8, false, Color.White, false);
        }

        /// <summary>
        /// Draws a line of text; centered puts it in the middle of the screen's width.
        /// </summary>
        public void DrawString(string text, Fonts font, int px, int py, bool shadowed, Color color, bool centered)
        {
            var spriteFont = GetFont(font);
            text = ScrubText(text);
            if (centered)
                px = (WidthInPixels - (int)spriteFont.MeasureString(text).X) / 2;

            var position = new Vector2(px, py);
            // The shadow is the same text in black, 1 pixel right and down, on the UITextShadow
            // layer under the text.
            if (shadowed)
                SpriteBatch.DrawString(spriteFont, text, position + Vector2.One, Color.Black, 0f, Vector2.Zero, 1f, SpriteEffects.None, SpriteLayers.UITextShadow.ToFloat());
            SpriteBatch.DrawString(spriteFont, text, position, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, SpriteLayers.UIText.ToFloat());
        }

        public void DrawTinyString(string text, int x, int y, Color color)
        {
            DrawString(text, Fonts.TinyFont, x, y, false, color, false);
        }

        public TextSprite CreateTextSprite(Fonts font)
        {
            return new TextSprite(this, GetFont(font)) { Layer = SpriteLayers.UIText };
        }

        public int GetStringWidthInPixels(string text, Fonts font)
        {
            // The text is scrubbed before measuring, so the width matches what DrawString draws.
            return (int)GetFont(font).MeasureString(ScrubText(text)).X;
        }

        /// <summary>
        /// The text with every character the fonts lack replaced by a question mark.
        /// </summary>
        public string ScrubText(string text)
        {
            // Null or empty text gives an empty string, so callers never pass null on to the font.
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Newlines pass through; any other character below 32 or above 255 becomes '?':
                // tab (9) and the euro sign (8364) are replaced, 'é' (233) is kept.
                if (chars[i] != '\n' && (chars[i] < FirstGlyph || chars[i] > LastGlyph))
                    chars[i] = '?';
            }
            return new string(chars);
        }

        #endregion
    }
}
