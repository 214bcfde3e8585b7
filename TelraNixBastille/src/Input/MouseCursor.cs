/*
 * Turns the window's mouse state into game-pixel coordinates and click edges. Update must run once
 * per frame before the properties are read: it moves the last state into _last, reads the new one,
 * and computes X, Y and Moved. The "New" click properties hold for exactly one Update after a
 * button goes down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Bastille.Input
{
    /// <summary>
    /// The mouse in game pixels: the window position less the image's offset, divided by its scale.
    /// </summary>
    public class MouseCursor
    {
        private MouseState _current;
        private MouseState _last;

        public MouseCursor()
        {
            PixelScale = 1f;
        }

        public Point ScreenOffset { get; set; }

        /// <summary>
        /// Starts at 1; it must not be set to 0, since Update divides by it.
        /// </summary>
        public float PixelScale { get; set; }

        public int X { get; private set; }

        public int Y { get; private set; }

        public bool Moved { get; private set; }

        public bool LeftClickHeld
        {
            get { return _current.LeftButton == ButtonState.Pressed; }
        }

        public bool LeftClickNew
        {
            get { return LeftClickHeld && _last.LeftButton == ButtonState.Released; }
        }

        public bool RightClickNew
        {
            get { return _current.RightButton == ButtonState.Pressed && _last.RightButton == ButtonState.Released; }
        }

        public void Update()
        {
            _last = _current;
            _current = Mouse.GetState();
            // For example, with an offset of (80, 0), a scale of 2 and a window x of 180, X = (180
            // - 80) / 2 = 50; the cast truncates toward zero, so a window x of 79 also gives 0.
            int x = (int)((_current.X - ScreenOffset.X) / PixelScale);
            int y = (int)((_current.Y - ScreenOffset.Y) / PixelScale);
            // Moved compares game pixels, so motion within one game pixel does not count.
            Moved = x != X || y != Y;
            X = x;
            Y = y;
        }
    }
}
