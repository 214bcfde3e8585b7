using TelraNix.Bastille.Actors.Kinematics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
	/// <summary>
	/// A type of gear block that will have a shroud appended
	/// to it.
	/// </summary>
	class CagedMovingBlock : GearBlock
	{
		private Shroud _myShroud;

		public CagedMovingBlock(int groupID, Directions moveDirection, MoveSpeeds moveSpeed, GadgetStyles style)
			: base(groupID, moveDirection, moveSpeed, style)
		{
		}

		public override void SetIntention()
		{
			// The shroud is built on the first SetIntention, at the block's position at that
			// moment. The null check keeps it to a single added shroud.
			if (_myShroud == null)
			{
				_myShroud = new Shroud(this.Style);
				_myShroud.WarpToMyPosition(this);
				WorldService.AddActor(_myShroud);
			}
			
			base.SetIntention();
		}
	}
}
