/*
 * Acts as a switch that reacts only to kinematic bodies, such as blocks. When pressed it starts
 * its Ticker countdown. After the ticker completes, SetIntention sets the relay state locally
 * every frame from the switch mode. The ticker's sprite is drawn at the switch's top-left corner
 * and hidden along with the switch when the style is Hidden.
 */
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Actors.Kinematics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
	class BlockSensor : Switch
	{
		protected Ticker _ticker;

		public BlockSensor(int groupID, SwitchModes switchMode, GadgetStyles style, MoveSpeeds speed)
			: base(groupID, switchMode, style)
		{
			this.OnlyDetectKinematics = true;
			this.Body.Name = "Block Sensor Space";
			
			PressedSprite = GraphicsProvider.CreateSprite(new TileIndex(12, 8));
			UnpressedSprite = GraphicsProvider.CreateSprite(new TileIndex(13, 8));
			
			PressedDecal = GraphicsProvider.CreateSprite(new TileIndex(4, 9));
			UnpressedDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 9));
			
			SetSprite();

			_ticker = new Ticker(this, speed, GraphicsProvider.CreateSprite(new TileIndex(14, 8)));
		}
		
		public override void WarpToScreenPosition(int x, int y)
		{
			base.WarpToScreenPosition(x, y);
			// Keeps the ticker sprite aligned with the switch whenever it is placed.
			_ticker.Sprite.DrawPosition = this.TopLeftPositionPixel;
		}
		
		protected override void OnPressed()
		{
			_ticker.StartCountdown();
			
			base.OnPressed();
		}
		
		public override void SetIntention()
		{
			base.SetIntention();
			
			// An On-mode sensor connects its relay and any other mode disconnects it; this holds
			// every frame from completion on.
			if (_ticker.IsComplete)
			{
				// Normally Open...
				if (this.SwitchMode == SwitchModes.On)
					this.Relay.SetStateLocally(ConnectionStates.ConnectedFloating);
				// Normally Closed...
				else
					this.Relay.SetStateLocally(ConnectionStates.DisconnectedFloating);
			}
		}

		public override void UpdateGraphics()
		{
			if (Style == GadgetStyles.Hidden)
			{
				Sprite.Invisible = true;
				_ticker.Sprite.Invisible = true;
			}
			else
				SetSprite();

			_ticker.Update();
			
			base.UpdateGraphics();
		}
		
		protected override void SetSprite()
		{
			this.Sprite = AlreadyActivated ? PressedSprite : UnpressedSprite;
			this.Sprite.Layer = SpriteLayers.EnvironmentBehindGears;

			SetDecal(this.Relay.HasPower ? PressedDecal : UnpressedDecal);
			// Both decals sit one layer below the switch sprite so the switch covers them.
			PressedDecal.Layer = this.Sprite.Layer - 1;
			UnpressedDecal.Layer = this.Sprite.Layer - 1;
		}
		
		public override void Draw()
		{
			_ticker.Sprite.Draw();
			
			base.Draw();
		}

		public override Sprite GetThingSelectorIcon()
		{
			return GraphicsProvider.CreateSprite(new TileIndex(15, 7));
		}
	}
}
