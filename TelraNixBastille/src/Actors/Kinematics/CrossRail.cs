/*
 * A rail crossing that links this cell to all four neighbours. For each axis it adds two opposite
 * directions on this cell and, on each neighbour, the direction back into this cell.
 */
namespace TelraNix.Bastille.Actors.Kinematics
{
	class CrossRail : Rail
	{
		public CrossRail()
		{
			Sprite = GraphicsProvider.CreateRegionTile(1, 1);
			Sprite.Layer = SpriteLayers.EnvironmentBackgroundRails;
		}

		public override void AddAvailableDirections(RailSystem railSystem)
		{
			// The vertical link is added from both ends: Y - 1 points South into this cell and Y +
			// 1 points North into it.
			railSystem.AddDirection(GridPosition.X, GridPosition.Y - 1, CardinalDirections.South);
			railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.South);
			railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.North);
			railSystem.AddDirection(GridPosition.X, GridPosition.Y + 1, CardinalDirections.North);
			railSystem.AddDirection(GridPosition.X - 1, GridPosition.Y, CardinalDirections.East);
			railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.East);
			railSystem.AddDirection(GridPosition.X, GridPosition.Y, CardinalDirections.West);
			railSystem.AddDirection(GridPosition.X + 1, GridPosition.Y, CardinalDirections.West);
		}
	}
}
