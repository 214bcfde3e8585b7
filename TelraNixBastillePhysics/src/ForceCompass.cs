/*
 * Holds one integer push force for each of the four directions. Values can be read by property or
 * by indexing with a Directions value, while only the indexer and SetAllForces can change them
 * from outside; the collision service's Shockwave uses SetAllForces.
 */
using System;

namespace TelraNix.Bastille.Physics
{
    public class ForceCompass
    {
        public ForceCompass() { }
        public int Up { get; private set; }
        public int Down { get; private set; }
        public int Left { get; private set; }
        public int Right { get; private set; }
        /// <summary>
        /// Reading None or any other non-cardinal direction throws ArgumentException, while writing
        /// one is silently ignored.
        /// </summary>
        public int this[Directions d]
        {
            get
            {
                switch (d)
                {
                    case Directions.Up:
                        return Up;
                    case Directions.Down:
                        return Down;
                    case Directions.Left:
                        return Left;
                    case Directions.Right:
                        return Right;
                    default:
                        throw new ArgumentException("No force for direction " + d);
                }
            }
            set
            {
                switch (d)
                {
                    case Directions.Up:
                        Up = value;
                        break;
                    case Directions.Down:
                        Down = value;
                        break;
                    case Directions.Left:
                        Left = value;
                        break;
                    case Directions.Right:
                        Right = value;
                        break;
                }
            }
        }
        public void SetAllForces(int f)
        {
            Up = f;
            Down = f;
            Left = f;
            Right = f;
        }
        /// <summary>
        /// Prints as {u:U, d:D, l:L, r:R}, for example {u:5, d:5, l:5, r:5} after SetAllForces(5).
        /// </summary>
        public override string ToString()
        {
            return "{u:" + Up + ", d:" + Down + ", l:" + Left + ", r:" + Right + "}";
        }
    }
}
