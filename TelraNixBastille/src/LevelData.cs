/*
 * Declares room view sizes, tile sets and delegates that hand one LevelData region, room or thing
 * definition to a handler.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace TelraNix.Bastille
{
	internal enum RoomViewSizes
	{
		Small = 0,
		Full = 1,
	}

	public enum TileSets
	{
		Prison = 0,
		BakedEarth = 1,
		GreenCavern = 2,
		Amethyst = 3,
		CrimsonPit = 4,
		GrayStone = 5,
		FrostCavern = 6,
		BlueEarth = 7,
		CityOfGold = 8,
		Overgrowth = 9,
		JadeTemple = 10,
		/// <summary>
		/// Equals the number of tile sets above, numbered 0 through 10.
		/// </summary>
		TOTAL = 11,
	}

	delegate void RegionEventHandler(LevelData.RegionDef region);
	delegate void RoomEventHandler(LevelData.RoomDef room);
	delegate void ThingEventHandler(LevelData.ThingDef thing);
}
