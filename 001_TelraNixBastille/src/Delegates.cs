using System;
using TelraNix.Engine;
using TelraNix.Engine.Core;
using TelraNix.Engine.Core.Files;
using TelraNix.Engine.Core.Rendering;
using TelraNix.Bastille;

namespace TelraNix.Bastille
{
    //These are delegates. Consider them "typedef function indicators" in C++.
	//I prefer to keep my delegates in one place, so they're not just strewn about everywhere.

	/// <summary> Any game event that involves a <see cref="Creature"/>. </summary>
	/// <param name="creature">The creature involved.</param>
	internal delegate void CreatureEventHandler(Creature creature);

	/// <summary> Any game event that involves obtaining a <see cref="PickupItem"/>. </summary>
	/// <param name="item">The item obtained.</param>
	internal delegate void ObtainItemEventHandler(PickupItem item);

	/// <summary> Something has happened to a <see cref="RoomLayer"/>. </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="layer">The layer affected.</param>
	public delegate void RoomLayerEventHandler(Object sender, RoomLayers layer);
}
