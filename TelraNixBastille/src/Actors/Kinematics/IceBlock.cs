/*
 * A block of ice material with surface friction 0.97; a bash pushes it 256 in the bash direction,
 * but only while it is supported.
 */
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Kinematics
{
	class IceBlock : BlockBase
	{
		static readonly TileIndex IceTile = new TileIndex(1, 7);

		public IceBlock()
			: base(ClippingModes.ClipsAllBodyTypes)
		{
			Material = Material.Ice;
			Body.Name = "Ice Block";
			KinematicBody.SurfaceFriction = 0.97f;
			Sprite = GraphicsProvider.CreateSprite(IceTile);
		}

		public override void OnBash(Actor basher, Directions bashDirection)
		{
			if (KinematicBody.IsSupported)
				KinematicBody.TryMove(bashDirection, 256);
		}
	}
}
