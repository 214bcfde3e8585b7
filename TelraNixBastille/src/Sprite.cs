using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille
{
    /// <summary>
    /// A cell of a sheet texture, animated over FrameCount cells to its right, drawn at a pixel
    /// position with a tint, a flip, a quarter-turn or free rotation, a scale and a layer.
    /// Made by the GraphicsProvider's factories.
    /// </summary>
    public class Sprite
    {
        private readonly GraphicsProvider _provider;
        private readonly Texture2D _sheet;
        private readonly TileIndex _tileIndex;
        private int _frame;
        private int _frameTimer;
        private int _autoRotateTimer;
        private float _fineAngle;
        private float _alpha = 1f;

        /// <summary>
        /// Starts with the tile index's own quarter turn, a white tint and scale 1.
        /// </summary>
        internal Sprite(GraphicsProvider provider, Texture2D sheet, TileIndex tileIndex)
        {
            _provider = provider;
            _sheet = sheet;
            _tileIndex = tileIndex;
            Rotation = tileIndex.Rotation;
            DrawColor = Color.White;
            Scale = 1;
        }

        #region Properties

        /// <summary>
        /// Top left pixel.
        /// </summary>
        public Point DrawPosition { get; set; }

        public Color DrawColor { get; set; }

        public SpriteEffects SpriteEffect { get; set; }

        public SpriteLayers Layer { get; set; }

        public bool Invisible { get; set; }

        public int Scale { get; set; }

        /// <summary>
        /// Quarter turn of the cell; Down is unturned.
        /// </summary>
        public Directions Rotation { get; set; }

        /// <summary>
        /// Turns by a free angle (SetRotation, SetPercentRotation) instead of Rotation.
        /// </summary>
        public bool RotationFine { get; set; }

        /// <summary>
        /// Turns a quarter every AutoRotateFrameDelay frames this way.
        /// </summary>
        public RotationDirections AutoRotateDirection { get; set; }

        public int AutoRotateFrameDelay { get; set; }

        #endregion

        #region Methods

        public void SetAlpha(float alpha)
        {
            _alpha = alpha;
        }

        /// <summary>
        /// Turns a gear of 8 pixels' radius that has rolled this many pixels.
        /// </summary>
        public void SetRotation(int distanceRolled)
        {
            // Angle in radians is arc length over radius: 16 pixels rolled gives 2 radians. The
            // value is not wrapped.
            _fineAngle = distanceRolled / 8f;
        }

        /// <summary>
        /// Turns by a share of a whole turn, 0 to 1.
        /// </summary>
        public void SetPercentRotation(float percent)
        {
            // For example, 0.25 gives π/2.
            _fineAngle = percent * MathHelper.TwoPi;
        }

        public void RestartAnimation()
        {
            _frame = 0;
            _frameTimer = 0;
        }

        public void Update()
        {
            // Single-frame sprites skip the timer. Otherwise the frame advances once every
            // FrameDelay updates: with FrameCount 4 and FrameDelay 5, the cycle repeats every 20
            // updates.
            if (_tileIndex.FrameCount > 1 && ++_frameTimer >= _tileIndex.FrameDelay)
            {
                _frameTimer = 0;
                _frame = (_frame + 1) % _tileIndex.FrameCount;
            }

            // Any other RotationDirections value leaves Rotation alone. A delay of 1 or less turns
            // on every update.
            if (AutoRotateDirection == RotationDirections.Clockwise || AutoRotateDirection == RotationDirections.Counterclockwise)
            {
                if (++_autoRotateTimer >= AutoRotateFrameDelay)
                {
                    _autoRotateTimer = 0;
                    // Directions other than Up, Left and Right count as Down before turning.
                    Rotation = AutoRotateDirection == RotationDirections.Clockwise
                                   ? QuarterTurns(Rotation).Rotate90Clockwise()
                                   : QuarterTurns(Rotation).Rotate90Counterclockwise();
                }
            }
        }

        public void Draw()
        {
            if (Invisible)
                return;

            int size = _tileIndex.Size;
            // Animation frames are consecutive cells to the right of (X, Y). With size 16, X 2 and
            // frame 1, the source x is 48.
            var source = new Rectangle((_tileIndex.X + _frame) * size, _tileIndex.Y * size, size, size);
            var origin = new Vector2(size / 2f, size / 2f);
            // SpriteBatch rotates and scales about origin. Shifting by origin times Scale keeps
            // DrawPosition as the top left of the unturned, scaled cell.
            var position = new Vector2(DrawPosition.X, DrawPosition.Y) + origin * Scale;
            float angle = RotationFine ? _fineAngle : QuarterTurnAngle(Rotation);

            // Color times a float scales all four channels, so alpha also darkens the tint.
            _provider.SpriteBatch.Draw(_sheet, position, source, DrawColor * _alpha, angle, origin, Scale, SpriteEffect, Layer.ToFloat());
        }

        private static Directions QuarterTurns(Directions d)
        {
            return d == Directions.Up || d == Directions.Left || d == Directions.Right ? d : Directions.Down;
        }

        /// <summary>
        /// Positive SpriteBatch angles turn clockwise on screen, so Left is a quarter turn and Up a
        /// half turn.
        /// </summary>
        private static float QuarterTurnAngle(Directions d)
        {
            switch (d)
            {
                case Directions.Left:
                    return MathHelper.PiOver2;
                case Directions.Up:
                    return MathHelper.Pi;
                case Directions.Right:
                    return MathHelper.Pi + MathHelper.PiOver2;
                default:
                    return 0f;
            }
        }

        #endregion
    }
}
