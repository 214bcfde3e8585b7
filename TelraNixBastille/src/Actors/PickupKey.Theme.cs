/*
 * Holds the tiles for the key and for the bubble drawn over it.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors
{
	partial class PickupKey
	{
		readonly TileIndex TileIndex_DoorPlugin = new TileIndex(9, 4, 4, 10);
		readonly TileIndex TileIndex_DoorPluginBubble = new TileIndex(9, 5, 3, 7);
	}
}
