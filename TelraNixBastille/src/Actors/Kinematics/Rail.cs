/*
 * A base for rail pieces: intangible kinematic actors that report their grid cell and obstruction
 * area and register their moves with a RailSystem.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Kinematics
{
	abstract class Rail : KinematicActor, IRailProvider
	{
		protected Rail()
			: base(true, true, ClippingModes.IntangibleToAll)
		{
		}

		public Point GridPosition
		{
			get{return KinematicBody.GridPosition;}
		}

		public Rectangle GridArea
		{
			get { return KinematicBody.KinematicObstructionRect; }
		}

		public override string ToString()
		{
			return "Rail:[" + GridPosition.X + "," + GridPosition.Y + "]";
		}

		/// <summary>
		/// This adds nothing unless a subclass overrides it.
		/// </summary>
		public virtual void AddAvailableDirections(RailSystem railSystem)
		{
		}
	}
}
