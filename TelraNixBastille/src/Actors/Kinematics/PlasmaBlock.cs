/*
 * A zero-mass block that clips only kinematic bodies; Switch ignores zero-mass bodies, so this
 * block cannot press one.
 */
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Kinematics
{
	class PlasmaBlock : BlockBase
	{
		public PlasmaBlock()
			: base(ClippingModes.ClipsKinematicsOnly)
		{
			Body.Name = "Plasma Block";
			Body.HasZeroMass = true;
			Sprite = GraphicsProvider.CreateSprite(new TileIndex(5, 6, 3, 6));
		}
	}
}
