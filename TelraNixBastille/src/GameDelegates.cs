/*
 * Declares two delegates: one for actor events with a sender and arguments, and one that receives
 * a map position.
 */
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Actors.Dynamics;

namespace TelraNix.Bastille
{
	public delegate void ActorEventHandler(object sender, ActorEventArgs e);

	delegate void MapPositionEventHandler(MapPosition mapPosition);
}
