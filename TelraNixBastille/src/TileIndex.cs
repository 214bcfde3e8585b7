/*
 * Describes one sprite cell in a tile sheet by its X and Y position, with its size, an optional
 * animation and a rotation. The shorter constructors chain into the full one, defaulting to one
 * frame, a frame delay of 1, a size of 16 and Down rotation. A delay of zero or less is raised to
 * 1.
 */
namespace TelraNix.Bastille
{
    public struct TileIndex
    {
        #region Fields
        public readonly int X;
        public readonly int Y;
        public readonly int Size;

        //Animation
        public readonly int FrameCount;
        public readonly int FrameDelay;

        public readonly Directions Rotation;
        #endregion

        public TileIndex(int x, int y)
            : this(x, y, Directions.Down)
        {
        }

        public TileIndex(int x, int y, Directions rotation)
            : this(x, y, 1, 1)
        {
            Rotation = rotation;
        }

        public TileIndex(int x, int y, int frames, int frameDelay, int size)
            : this(x, y, frames, frameDelay, size, Directions.Down)
        {
        }

        public TileIndex(int x, int y, int frames, int frameDelay, int size, Directions rotation)
        {
            Rotation = rotation;
            X = x;
            Y = y;
            Size = size;
            FrameCount = frames;
            FrameDelay = frameDelay;
            if (FrameDelay <= 0)
            {
                FrameDelay = 1;
            }
        }

        public TileIndex(int x, int y, int frames, int frameDelay)
            : this(x, y, frames, frameDelay, 16)
        {
        }

        public TileIndex(int x, int y, int size)
            : this(x, y, 1, 1, size)
        {
        }

        public int AnimationTimeInFrames
        {
            // Index of the last frame tick in one cycle: 4 frames with a delay of 8 give 31.
            get { return FrameCount*FrameDelay - 1; }
        }

        public override string ToString()
        {
            return "[" + X + ", " + Y + "] Size: " + Size;
        }
    }
}
