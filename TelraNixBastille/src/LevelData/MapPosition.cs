/*
 * A cell position in a room's grid as two read-only integers, with (-1, -1) as Empty for no cell.
 * Equality compares both coordinates, and the hash mixes them.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.LevelData
{
    /// <summary>
    /// A cell of a room's grid, or Empty for none.
    /// </summary>
    public struct MapPosition
    {
        public readonly int X;
        public readonly int Y;

        public MapPosition(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static readonly MapPosition Empty = new MapPosition(-1, -1);

        public static MapPosition FromPoint(Point p)
        {
            return new MapPosition(p.X, p.Y);
        }

        public static bool operator ==(MapPosition a, MapPosition b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(MapPosition a, MapPosition b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is MapPosition && this == (MapPosition)obj;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR: (1, 2) hashes to 397 ^ 2 = 399, and Empty to
            // -397 ^ -1 = 396.
            return X * 397 ^ Y;
        }
    }
}
