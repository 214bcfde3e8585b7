/*
 * Defines the direction, axis, rotation and support-status enums used by movement code, plus
 * extension helpers that shift points and rectangles and that flip, rotate and classify
 * directions. Offset works in screen space, where Up lowers Y. GetDirectionFromFeetOrientation
 * picks a travel direction perpendicular to where the feet point, and its results match
 * Rotate90Clockwise and Rotate90Counterclockwise applied to the feet direction. The turning and
 * axis helpers handle only the four basic directions. Depending on the method, None and the
 * combined compass values either pass through unchanged, map to None, or raise exceptions.
 */
using Microsoft.Xna.Framework;
using System;

namespace TelraNix.Bastille
{
    public delegate void DirectionEventHandler(object sender, Directions direction);

    public enum Directions
    {
        None,
        Up,
        Down,
        Left,
        Right,

        // Compass names, as the editor's palette gives a thing's direction.
        North = Up,
        South = Down,
        West = Left,
        East = Right,
        NorthSouth,
        EastWest,
        NorthEast,
        EastSouth,
        SouthWest,
        WestNorth
    }

    public enum MovementAxis
    {
        Horizontal,
        Vertical
    }

    public enum RoomBoundsState
    {
        WithinRoom,
        PartiallyLeavingRoom,
        CompletelyLeftRoom
    }

    public enum ZoomerTypes
    {
        Ground,
        CanWalkUpWalls,
        CanWalkOnCeilings
    }

    public enum RotationDirections
    {
        None,
        Clockwise,
        Counterclockwise,
        Neutral // used in places where Zoomers don't arbitrarily rotate one way or the other
    }

    public enum FeetSupportedStatuses
    {
        Unsupported,
        LeftSupported,
        RightSupported,
        FullySupported
    }

    public static class Extensions
    {
        public static Directions GetRandomDirection()
        {
            // RandomMax(3) returns 0 through 3 inclusive, so each of the four basic directions
            // comes out with equal chance and None never does.
            int dir = RNG.RandomMax(3);

            if (dir == 0)
            {
                return Directions.Up;
            }

            if (dir == 1)
            {
                return Directions.Down;
            }

            if (dir == 2)
            {
                return Directions.Left;
            }

            return Directions.Right;
        }

        public static Point Offset(this Point p, Directions d, int pixels)
        {
            // Y grows downward here: (10,10) moved Up by 3 gives (10,7). None and combined values
            // return the point unchanged.
            switch (d)
            {
                case Directions.Left:
                    return new Point(p.X - pixels, p.Y);
                case Directions.Right:
                    return new Point(p.X + pixels, p.Y);
                case Directions.Up:
                    return new Point(p.X, p.Y - pixels);
                case Directions.Down:
                    return new Point(p.X, p.Y + pixels);
                default:
                    return p;
            }
        }

        public static Rectangle Offset(this Rectangle rect, Directions d, int pixels)
        {
            // Only X or Y shifts, so the width and height stay the same. Any other direction
            // returns the rectangle as it is.
            switch (d)
            {
                case Directions.Left:
                    return new Rectangle(rect.X - pixels, rect.Y, rect.Width, rect.Height);
                case Directions.Right:
                    return new Rectangle(rect.X + pixels, rect.Y, rect.Width, rect.Height);
                case Directions.Up:
                    return new Rectangle(rect.X, rect.Y - pixels, rect.Width, rect.Height);
                case Directions.Down:
                    return new Rectangle(rect.X, rect.Y + pixels, rect.Width, rect.Height);
                default:
                    return rect;
            }
        }

        public static RotationDirections Opposite(this RotationDirections rot)
        {
            // None and Neutral have no opposite and come back unchanged.
            switch (rot)
            {
                case RotationDirections.Clockwise:
                    return RotationDirections.Counterclockwise;
                case RotationDirections.Counterclockwise:
                    return RotationDirections.Clockwise;
                default:
                    return rot;
            }
        }

        public static Directions Opposite(this Directions d)
        {
            switch (d)
            {
                case Directions.Up:
                    return Directions.Down;
                case Directions.Down:
                    return Directions.Up;
                case Directions.Left:
                    return Directions.Right;
                case Directions.Right:
                    return Directions.Left;
                // None and the combined compass values map to None rather than throwing.
                default:
                    return Directions.None;
            }
        }

        // Very important method, is the basis for wall-walking and pcdw.
        // An input direction tells how the Zoomer is orienting its feet/adjusting to the world.
        // This takes that + a rotation, and produces a new direction that borrows the rotation of the former but the direction of the latter.
        public static Directions GetDirectionFromFeetOrientation(this RotationDirections inputRotation, Directions feetDirection)
        {
            // Any rotation other than Clockwise, including None and Neutral, takes the second
            // branch. The clockwise result equals the feet direction turned 90 degrees
            // counterclockwise, so feet Down gives Right. The other result equals the feet
            // direction turned clockwise. None or combined feet directions throw.
            switch (feetDirection)
            {
                case Directions.Down:
                    return inputRotation == RotationDirections.Clockwise ? Directions.Right : Directions.Left;
                case Directions.Left:
                    return inputRotation == RotationDirections.Clockwise ? Directions.Down : Directions.Up;
                case Directions.Right:
                    return inputRotation == RotationDirections.Clockwise ? Directions.Up : Directions.Down;
                case Directions.Up:
                    return inputRotation == RotationDirections.Clockwise ? Directions.Left : Directions.Right;
                default:
                    throw new InvalidOperationException();
            }
        }

        public static Directions Rotate90Clockwise(this Directions inputDirection)
        {
            // The cycle is Up→Right→Down→Left→Up. Rotate90Counterclockwise is its exact inverse,
            // so applying both returns the input.
            switch (inputDirection)
            {
                case Directions.Down:
                    return Directions.Left;
                case Directions.Right:
                    return Directions.Down;
                case Directions.Up:
                    return Directions.Right;
                case Directions.Left:
                    return Directions.Up;
                default:
                    throw new InvalidOperationException();
            }
        }

        public static Directions Rotate90Counterclockwise(this Directions inputDirection)
        {
            switch (inputDirection)
            {
                case Directions.Down:
                    return Directions.Right;
                case Directions.Right:
                    return Directions.Up;
                case Directions.Up:
                    return Directions.Left;
                case Directions.Left:
                    return Directions.Down;
                default:
                    throw new InvalidOperationException();
            }
        }

        public static MovementAxis GetAxis(this Directions direction)
        {
            // None and combined values have no axis and raise ArgumentException, unlike the
            // rotation helpers, which throw InvalidOperationException.
            switch (direction)
            {
                case Directions.Up:
                case Directions.Down:
                    return MovementAxis.Vertical;
                case Directions.Left:
                case Directions.Right:
                    return MovementAxis.Horizontal;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
