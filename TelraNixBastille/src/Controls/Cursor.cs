/*
 * Keeps a cursor position on a grid from (0, 0) to (XMax, YMax), moves it one cell at a time with
 * key-repeat timing, and draws it as a blinking tile sprite. Move uses the held direction and a
 * frame count to decide whether this call should step, checks the grid bounds, and hands the new
 * cell to WarpTo. WarpTo clamps the cell, restarts the blink and raises Moved. Update advances the
 * blink counter and Draw reads it, so both must run every frame for the blink to work.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// A blinking cursor on a grid of 16-pixel cells (with padding between them) from 0 to
    /// XMax/YMax inclusive.
    /// </summary>
    public class Cursor : Control
    {
        /// <summary>
        /// Frames the cursor stays lit, and then stays dark; one full blink is twice this.
        /// </summary>
        private const int BlinkTime = 15;
        /// <summary>
        /// While the same direction is held, the first repeat comes this many calls after the first
        /// step, and later repeats come every RepeatInterval calls.
        /// </summary>
        private const int RepeatDelay = 15;
        private const int RepeatInterval = 4;

        private Point _position;
        private int _blinkTimer;
        private Directions _heldDirection;
        private int _heldFrames;

        public Cursor()
        {
            DrawColor = Color.White;
        }

        public event EventHandler Moved;
        public event DirectionEventHandler HitBoundary;

        public int XMax { get; set; }

        public int YMax { get; set; }

        public int PaddingX { get; set; }

        public int PaddingY { get; set; }

        public CursorStyles Style { get; set; }

        /// <summary>
        /// Stays lit instead of blinking.
        /// </summary>
        public bool BlinkOff { get; set; }

        public Color DrawColor { get; set; }

        public int X
        {
            get { return _position.X; }
        }

        public int Y
        {
            get { return _position.Y; }
        }

        public Point Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Moves a cell; at the edge it stays and raises HitBoundary instead. Called every frame
        /// with the direction held, it moves at once, then again after a delay, then steadily.
        /// </summary>
        public bool Move(Directions direction)
        {
            // A new direction resets the count and steps at once. With the same direction, steps
            // fall on counts 15, 19, 23 and so on; at count 16, (16 - 15) % 4 = 1, so the call
            // returns without moving.
            if (direction != _heldDirection)
            {
                _heldDirection = direction;
                _heldFrames = 0;
            }
            else if (++_heldFrames < RepeatDelay || (_heldFrames - RepeatDelay) % RepeatInterval != 0)
                return false;

            var target = _position.Offset(direction, 1);
            if (target == _position)
                return false;

            // A step off the grid leaves the position unchanged: only HitBoundary is raised, and
            // the call returns false.
            if (target.X < 0 || target.Y < 0 || target.X > XMax || target.Y > YMax)
            {
                if (HitBoundary != null)
                    HitBoundary(this, direction);
                return false;
            }

            WarpTo(target);
            return true;
        }

        public void WarpTo(Point position)
        {
            // Clamping keeps any requested point inside the grid, so (-3, 50) with YMax 9 lands on
            // (0, 9). Resetting the blink timer shows the cursor lit right after it moves.
            _position = new Point(MathHelper.Clamp(position.X, 0, XMax), MathHelper.Clamp(position.Y, 0, YMax));
            _blinkTimer = 0;
            if (Moved != null)
                Moved(this, EventArgs.Empty);
        }

        public void MoveTo(Point position)
        {
            WarpTo(position);
        }

        public override void Update(GameTime gameTime)
        {
            // Counts 0 to 29 and wraps; Draw shows the cursor while the count is under BlinkTime.
            _blinkTimer = (_blinkTimer + 1) % (BlinkTime * 2);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (BlinkOff || _blinkTimer < BlinkTime)
            {
                var sprite = GraphicsProvider.CreateParticle(new TileIndex((int)Style, 10));
                // Each cell is 16 pixels plus padding wide, so X = 3 with PaddingX = 4 puts the
                // sprite 60 pixels right of the control's corner.
                sprite.DrawPosition = new Point(TopLeftPosition.X + X * (16 + PaddingX), TopLeftPosition.Y + Y * (16 + PaddingY));
                sprite.DrawColor = DrawColor;
                sprite.Layer = SpriteLayers.UICursor;
                sprite.Draw();
            }
            base.Draw(gameTime);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
