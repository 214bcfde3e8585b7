using System;
using TelraNix.Bastille;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Dynamics;

namespace TelraNix.Bastille
{
    //These are delegates. Consider them "typedef function indicators" in C++.
	//I prefer to keep my delegates in one place, so they're not just strewn about everywhere.

	/// <summary> Any game event that involves a <see cref="Creature"/>. </summary>
	/// <param name="creature">The creature involved.</param>
	internal delegate void CreatureEventHandler(Creature creature);

	/// <summary> Any game event that involves obtaining a <see cref="PickupKey"/>. </summary>
	/// <param name="item">The item obtained.</param>
	internal delegate void ObtainItemEventHandler(PickupKey item);

	/// <summary> Something has happened to a <see cref="RoomLayer"/>. </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="layer">The layer affected.</param>
	public delegate void RoomLayerEventHandler(Object sender, RoomLayers layer);
}
