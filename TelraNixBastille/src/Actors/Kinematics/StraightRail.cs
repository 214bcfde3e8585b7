/*
 * A straight rail joining the two neighbours along its axis, with each link added from both ends.
 */
namespace TelraNix.Bastille.Actors.Kinematics
{
	class StraightRail : Rail
	{
		readonly MovementAxis Orientation;

		public StraightRail(MovementAxis orientation)
		{
			Orientation = orientation;
			Sprite = GraphicsProvider.CreateRegionTile(0, 1);
			// The same tile is turned Down for vertical and Left for horizontal.
			Sprite.Rotation = orientation == MovementAxis.Vertical ? Directions.Down : Directions.Left;
			Sprite.Layer = SpriteLayers.EnvironmentBackgroundRails;
		}

		public override void AddAvailableDirections(RailSystem railSystem)
		{
			if (Orientation == MovementAxis.Vertical)
			{
				// For a vertical rail, Y - 1 and this cell link by South and North, and so do this
				// cell and Y + 1.
				railSystem.AddDirection(GridPosition.X, GridPosition.Y - 1, CardinalDirections.South);
				railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.South);
				railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.North);
				railSystem.AddDirection(GridPosition.X, GridPosition.Y + 1, CardinalDirections.North);
			}
			else
			{
				// For a horizontal rail, X - 1 points East into this cell and X + 1 points West
				// into it.
				railSystem.AddDirection(GridPosition.X - 1, GridPosition.Y, CardinalDirections.East);
				railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.East);
				railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.West);
				railSystem.AddDirection(GridPosition.X + 1, GridPosition.Y, CardinalDirections.West);
			}
		}
	}
}
