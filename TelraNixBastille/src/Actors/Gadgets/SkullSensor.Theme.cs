/*
 * Tile positions for the skull's ready, inactive and pressed images, its powered and unpowered
 * decals, and the flame particle made once the sensor locks pressed.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille;

namespace TelraNix.Bastille.Actors.Gadgets
{
	partial class SkullSensor
	{
		readonly TileIndex TileIndex_SkullSensor = new TileIndex(7, 0);
		readonly TileIndex TileIndex_SkullSensorInactive = new TileIndex(8, 0);
		readonly TileIndex TileIndex_SkullSensorBurning = new TileIndex(9, 0);
		readonly TileIndex TileIndex_SkullSensorDecal = new TileIndex(10, 0);
		readonly TileIndex TileIndex_SkullSensorDecalPowerOff = new TileIndex(11, 0);
		readonly TileIndex TileIndex_SkullSensorFirePartial = new TileIndex(0, 9, 4, 6);
	}
}
