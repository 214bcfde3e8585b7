/*
 * Keeps a grid of allowed rail directions for cars. Each added rail writes its directions into a
 * 100 by 100 table of flags through AddDirection, and cars ask CanMove or GetNextDirection with
 * their grid position to choose a way to travel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelraNix.Bastille.Actors;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors
{
    public class RailSystem : IRailSystem
    {
        private List<IRailProvider> _rails = new List<IRailProvider>();
        /// <summary>
        /// Each cell holds combined direction flags, indexed by grid x then y.
        /// </summary>
        private CardinalDirections[,] _railDirectionTable = new CardinalDirections[100, 100];

        public RailSystem()
        {
        }

        public void AddRail(IRailProvider rail)
        {
            _rails.Add(rail);
            // The rail is expected to call back into AddDirection for the cells it covers.
            rail.AddAvailableDirections(this);
        }

        public void AddDirection(int x, int y, CardinalDirections railDirection)
        {
            // Flags are OR-ed in, so crossing or touching rails give a cell all of their
            // directions.
            _railDirectionTable[x, y] |= railDirection;
        }

        public void Clear()
        {
            // A fresh table drops every direction along with the rails.
            _railDirectionTable = new CardinalDirections[100, 100];
            _rails.Clear();
        }

        /// <summary>
        /// Returns the first added rail whose grid area contains the car, or null when none does.
        /// </summary>
        private IRailProvider GetRailFor(IRailConsumer car)
        {
            var p = car.GridPosition;
            foreach (var r in _rails)
            {
                if (r.GridArea.Contains(p))
                {
                    return r;
                }
            }

            return null;
        }

        public bool CanMove(IRailConsumer car, Directions desiredDirection)
        {
            var p = car.GridPosition;
            var mapDirections = _railDirectionTable[p.X, p.Y];
            // The requested direction is turned into a rail flag and tested against the car's
            // cell; any shared flag allows the move.
            if ((mapDirections & desiredDirection.ToRailDirection()) != CardinalDirections.None)
            {
                return true;
            }


            return false;
        }

        public override string ToString()
        {
            return "Rails: " + _rails.Count;
        }

        /// <summary>
        /// Keeps going the current way if the rail allows it, else turns along the rail, else
        /// (a dead end) gives the way back.
        /// </summary>
        public Directions GetNextDirection(IRailConsumer car, Directions currentDirection)
        {
            if (CanMove(car, currentDirection))
                return currentDirection;
            // Clockwise is tried before counterclockwise, so when both turns are open the
            // clockwise one is taken.
            if (CanMove(car, currentDirection.Rotate90Clockwise()))
                return currentDirection.Rotate90Clockwise();
            if (CanMove(car, currentDirection.Rotate90Counterclockwise()))
                return currentDirection.Rotate90Counterclockwise();
            return currentDirection.Opposite();
        }
    }
}
