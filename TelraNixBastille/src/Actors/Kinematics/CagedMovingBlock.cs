using System;
using TelraNix.Engine;
using TelraNix.Engine.Core;
  
namespace TelraNix.Bastille.Actors.Kinematics
{
	/// <summary>
	/// A variation of a <see cref="MovingBlock"/> that's surrounded by a cage (<see cref="Shroud"/>).
	/// </summary>
	internal class CagedMovingBlock : MovingBlock
	{
		/// <summary>
		/// The <see cref="Shroud"/> that exists exclusively for this instance.
		/// </summary>
		Shroud _myShroud;

		/// <summary>
		/// Create a new instance of <see cref="CagedMovingBlock"/>.
		/// </summary>
		/// <param name="groupID">The ID of the group that this block belongs to.</param>
		/// <param name="moveDirection">The sum of directions this block can move.</param>
		/// <param name="moveSpeed">How fast the block can move.</param>
		/// <param name="style">The style of the block and its cage.</param>
		public CagedMovingBlock(Int32 groupID, Directions moveDirection, MoveSpeeds moveSpeed, PoweredActorStyles style)
			: base(groupID, moveDirection, moveSpeed, style)
		{
		}


		/// <summary>
		/// Handles the logic that computes this block's intentions.
		/// </summary>
		public override void SetIntention()
		{
			//Special introductory logic: this block must create a shroud immediately upon entering
			//the world.
			if (_myShroud == null)
			{
				// Created only on the first SetIntention call. The null check keeps each block to
				// a single shroud, which shares the block's style.
				_myShroud = new Shroud(this.Style);
				// The shroud is positioned on the block before it is added to the world, and
				// before the block's own intention is computed.
				_myShroud.WarpToMyPosition(this);
				WorldService.AddActor(_myShroud);
			}

			//Then do normal moving block logic.
			base.SetIntention();
		}

	}
}
