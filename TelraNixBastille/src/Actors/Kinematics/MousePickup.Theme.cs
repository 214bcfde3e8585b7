/*
 * Holds the tile of the tablet left behind after pickup.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Kinematics
{
	partial class MousePickup
	{
		readonly TileIndex TileIndex_TabletLying = new TileIndex(4, 15, 4, 14);
	}
}
