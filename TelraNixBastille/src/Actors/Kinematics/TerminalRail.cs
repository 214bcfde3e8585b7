/*
 * An end-of-line rail with one exit toward Orientation. Each case adds that exit on this cell and
 * the opposite direction on the neighbour it leads to. Any other Directions value, such as None,
 * throws NotImplementedException when directions are gathered.
 */
using System;
using TelraNix.Bastille.Actors.Kinematics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Kinematics
{
	class TerminalRail : Rail
	{
		readonly Directions Orientation;

		public TerminalRail(Directions orientation)
		{
			Orientation = orientation;
			Sprite = GraphicsProvider.CreateRegionTile(3, 1);
			Sprite.Rotation = orientation;
			Sprite.Layer = SpriteLayers.EnvironmentBackgroundRails;
		}

		public override void AddAvailableDirections(RailSystem railSystem)
		{
			switch (Orientation)
			{
				// Up exits North, linking with Y - 1.
				case Directions.Up:
					railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.North);
					railSystem.AddDirection(GridPosition.X, GridPosition.Y - 1, CardinalDirections.South);
					break;
				// Down exits South, linking with Y + 1.
				case Directions.Down:
					railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.South);
					railSystem.AddDirection(GridPosition.X, GridPosition.Y + 1, CardinalDirections.North);
					break;
				// Left exits West, linking with X - 1.
				case Directions.Left:
					railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.West);
					railSystem.AddDirection(GridPosition.X - 1, GridPosition.Y, CardinalDirections.East);
					break;
				// Right exits East, linking with X + 1.
				case Directions.Right:
					railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.East);
					railSystem.AddDirection(GridPosition.X + 1, GridPosition.Y, CardinalDirections.West);
					break;
				default:
					throw new NotImplementedException();
			}
		}
	}
}
