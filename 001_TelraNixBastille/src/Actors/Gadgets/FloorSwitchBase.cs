using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Actors.Kinematics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
	abstract class FloorSwitchBase : Switch
	{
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
