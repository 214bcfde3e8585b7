/*
 * Splits the screen into square sectors of CollisionSectorSize pixels that group bodies for
 * collision lookups. BuildScreenSectors creates a row-major jagged grid and a flat list, and links
 * each sector to its neighbours within one step, itself included. Each sector keeps three lists
 * (all bodies, kinematic bodies, and bodies that do not ignore collisions), and AddBody and
 * RemoveBody keep them in step.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace TelraNix.Bastille.Physics
{
    internal class ScreenSector
    {
        /// <summary>
        /// With 24-pixel sectors, sector (2,1) spans x 48 to 72 and y 24 to 48.
        /// </summary>
        public const int CollisionSectorSize = 24;
        private readonly int GridX;
        private readonly int GridY;

        public List<Body> AllBodies = new List<Body>();
        public List<KinematicBody> KinematicBodies = new List<KinematicBody>();
        public List<Body> CollidableBodies = new List<Body>();
        public List<ScreenSector> AdjacentSectors = new List<ScreenSector>();

        private readonly int XMin;
        private readonly int YMin;
        private readonly int XMax;
        private readonly int YMax;

        #region Construction

        private ScreenSector(int gridX, int gridY)
        {
            GridX = gridX;
            GridY = gridY;

            XMin = GridX * CollisionSectorSize;
            YMin = GridY * CollisionSectorSize;
            XMax = XMin + CollisionSectorSize;
            YMax = YMin + CollisionSectorSize;
        }

        /// <summary>
        /// The result is indexed as output[gridY][gridX], and outputList must be non-null.
        /// Adjacency compares every pair in outputList, so a corner sector ends up with 4 entries
        /// (3 neighbours plus itself) and an interior sector with 9.
        /// </summary>
        public static ScreenSector[][] BuildScreenSectors(int gridXMax, int gridYMax, List<ScreenSector> outputList)
        {
            ScreenSector[][] output = new ScreenSector[gridYMax][];
            // For each row of space 
            for (int gridY = 0; gridY < gridYMax; gridY++)
            {
                output[gridY] = new ScreenSector[gridXMax];
                // For each column
                for (int gridX = 0; gridX < gridXMax; gridX++)
                {
                    var newSector = new ScreenSector(gridX, gridY);
                    output[gridY][gridX] = newSector;
                    outputList.Add(newSector);
                }
            }

            // Add references to adjacent sectors.
            foreach (var collisionSector in outputList)
            {
                int gridX = collisionSector.GridX;
                int gridY = collisionSector.GridY;
                foreach (var adjacentSector in outputList)
                {
                    if (collisionSector == adjacentSector) continue;
                    if (adjacentSector.GridX >= gridX - 1 && adjacentSector.GridX <= gridX + 1 &&
                        adjacentSector.GridY >= gridY - 1 && adjacentSector.GridY <= gridY + 1)
                        collisionSector.AdjacentSectors.Add(adjacentSector);
                }

                // And of course add itself
                collisionSector.AdjacentSectors.Add(collisionSector);
            }

            return output;
        }

        #endregion

        /// <summary>
        /// There is no duplicate or bounds check: adding a body twice lists it twice, and
        /// RemoveBody takes out only one copy from each list.
        /// </summary>
        public void AddBody(Body body)
        {
            AllBodies.Add(body);
            var k = body as KinematicBody;
            if (k != null) KinematicBodies.Add(k);
            if (!body.AlwaysIgnoreCollisions) CollidableBodies.Add(body);
        }

        /// <summary>
        /// Calls to this method are removed unless the build defines DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void EnsureWithinBounds(Body body)
        {
            if (!IsProperSectorFor(body))
                throw new InvalidOperationException("Adding body to wrong sector: " + body + ", " + this);
        }

        /// <summary>
        /// Returns at once if the body is absent. The generic Contains&lt;Body&gt; lets a plain
        /// Body be looked up in the kinematic list.
        /// </summary>
        public void RemoveBody(Body body)
        {
            if (!AllBodies.Contains(body))
                return;

            AllBodies.Remove(body);
            if (KinematicBodies.Contains<Body>(body))
                KinematicBodies.Remove(body as KinematicBody);

            if (CollidableBodies.Contains(body))
                CollidableBodies.Remove(body);
        }

        public void ClearBodies()
        {
            AllBodies.Clear();
            KinematicBodies.Clear();
            CollidableBodies.Clear();
        }

        /// <summary>
        /// Both edges are inclusive, so a body at x 48 counts as belonging to sector 1 and to
        /// sector 2.
        /// </summary>
        public bool IsProperSectorFor(Body body)
        {
            if (body.XScreenPixels < XMin || body.XScreenPixels > XMax ||
                body.YScreenPixels < YMin || body.YScreenPixels > YMax)
                return false;

            return true;
        }

        public bool ContainsBody(Body body)
        {
            return AllBodies.Contains(body);
        }

        /// <summary>
        /// Throws if any body's left or top lies outside the sector's bounds. The first body found
        /// outside with a negative left or top makes the method return instead, and the bodies
        /// after it go unchecked.
        /// </summary>
        public void Validate()
        {
            foreach (var body in AllBodies)
            {
                if (body.LeftSubPixel < XMin || body.TopSubPixel < YMin || body.LeftSubPixel > XMax || body.TopSubPixel > YMax)
                {
                    if (body.LeftSubPixel < 0 || body.TopSubPixel < 0) return;
                    throw new InvalidOperationException();
                }
            }
        }

        public override string ToString()
        {
            return "Sector[" + XMin + ", " + YMin + "], body count: " + AllBodies.Count;
        }
    }
}
