/*
 * Base for floor-mounted switches whose thin plate sits against the side they are pressed toward.
 * Pressing sets the relay state locally: On mode connects and any other mode disconnects. The
 * sprite is chosen by whether the switch was already activated and whether something is colliding
 * now. The decal is chosen by relay power and collision. InitializeCollisionArea is a helper for
 * subclasses and is not called here.
 */
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Actors.Kinematics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
	abstract class FloorSwitchBase : Switch
	{
		/// <summary>
		/// The Down default is replaced by the constructor argument.
		/// </summary>
		protected readonly Directions MoveDirection = Directions.Down;
		
		protected Sprite UnpressedInactiveSprite;
		protected Sprite PressedInactiveSprite;
		protected Sprite UnpressedUnpoweredDecal;
		protected Sprite PressedUnpoweredDecal;

		protected FloorSwitchBase(int groupID, SwitchModes switchMode, Directions moveDirection, GadgetStyles style)
			: base(groupID, switchMode, style)
		{
			MoveDirection = moveDirection;
		}

		/// <summary>
		/// A thin plate against the wall it is pressed toward, centered on that side of its cell.
		/// </summary>
		protected void InitializeCollisionArea()
		{
			// The plate is thin along the press axis and wide across it, with half extents of 512
			// by 1280 subpixels.
			if (MoveDirection.GetAxis() == MovementAxis.Vertical)
			{
				this.Body.HalfHeightSubpixel = 512;
				this.Body.HalfWidthSubpixel = 1280;
			}
			else
			{
				this.Body.HalfHeightSubpixel = 1280;
				this.Body.HalfWidthSubpixel = 512;
			}

			// Each direction places the sprite near that side and moves the placement point 6
			// toward it, then offsets the actor by 6 back. For example, Down uses tile offset (8,
			// 14), placement (0, 6) and actor offset (0, -6).
			switch (MoveDirection)
			{
				case Directions.Up:
					this.TileOffset = new Point(8, 2);
					this.OffsetWithinCellForMapPlacement = new Point(0, -6);
					this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(0, 6);
					break;
				case Directions.Down:
					this.TileOffset = new Point(8, 14);
					this.OffsetWithinCellForMapPlacement = new Point(0, 6);
					this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(0, -6);
					break;
				case Directions.Left:
					this.TileOffset = new Point(2, 8);
					this.OffsetWithinCellForMapPlacement = new Point(-6, 0);
					this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(6, 0);
					break;
				case Directions.Right:
					this.TileOffset = new Point(14, 8);
					this.OffsetWithinCellForMapPlacement = new Point(6, 0);
					this.KinematicBody.ActorOffsetFromKinematicOrigin = new Point(-6, 0);
					break;
			}
		}

		protected override void OnPressed()
		{
			// Normally Open...
			if (this.SwitchMode == SwitchModes.On)
				this.Relay.SetStateLocally(ConnectionStates.ConnectedFloating);
			// Normally Closed...
			else
				this.Relay.SetStateLocally(ConnectionStates.DisconnectedFloating);
			
			base.OnPressed();
		}
		
		protected override void SetSprite()
		{
			// An inactive switch has its own pressed and unpressed sprites, separate from the
			// activated ones.
			if (AlreadyActivated)
				this.Sprite = CurrentlyColliding ? PressedSprite : UnpressedSprite;
			else
				this.Sprite = CurrentlyColliding ? PressedInactiveSprite : UnpressedInactiveSprite;
			
			if (this.Relay.HasPower)
				SetDecal(CurrentlyColliding ? PressedDecal : UnpressedDecal);
			else
				SetDecal(CurrentlyColliding ? PressedUnpoweredDecal : UnpressedUnpoweredDecal);
		}
	}
}
