/*
 * Acts as a solid block that LightningMachines connect power to. Connecting starts a two-frame
 * countdown in SetIntention that marks the circuit as found. Until the last machine disconnects,
 * the block damages whatever bumps it with a Spark and shows its connected sprite. Its half
 * extents shrink from 2048 to 1792 subpixels while any machine is connected.
 */
using System.Collections.Generic;
using TelraNix.Bastille.Physics;
using TelraNix.Bastille.Actors.Dynamics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
	class Conductor : KinematicActor
	{
		readonly int _powerOnTime = 2;
		readonly Directions Direction;

		private Sprite _disconnectedSprite;
		private Sprite _connectedSprite;
		private Sprite _decal;

		private List<LightningMachine> _connectedMachines = new List<LightningMachine>();

		int _powerOnTimer = 0;
		bool _circuitFound = false;

		public Conductor(Directions direction, GadgetStyles style)
			: base(true, false, ClippingModes.ClipsAllBodyTypes)
		{
			Body.Name = "Conductor";
			this.Direction = direction;
			
			_disconnectedSprite = GraphicsProvider.CreateSprite(new TileIndex(1, 12));
			_connectedSprite = GraphicsProvider.CreateSprite(new TileIndex(0, 13, 4, 5));
			
			this.Sprite = _disconnectedSprite;
			
			_decal = GraphicsProvider.CreateSprite(new TileIndex(0, 12));
			_decal.Rotation = direction;
			_decal.Layer = SpriteLayers.EnvironmentForegroundDecals;
		}

		protected override void OnBumped(Actor bumpActor, Directions bumpDirection)
		{
			// Only damage if we're powered.
			if (_circuitFound)
				bumpActor.TryDamage(new Spark(this));
		}
		
		public void ConnectPower(LightningMachine machine)
		{
			_connectedMachines.Add(machine);
			
			// Start the relay cooldown timer.
			_powerOnTimer = _powerOnTime;
			
			// Adjust deep bounds of obstruction.
			this.Body.HalfHeightSubpixel = 1792;
			this.Body.HalfWidthSubpixel = 1792;
			this.Body.CacheDynamicObstructionRect();
		}
		
		public void DisconnectPower(LightningMachine machine)
		{
			_connectedMachines.Remove(machine);
			
			// Power and full size are restored only when the last connected machine leaves;
			// duplicates in the list each need their own disconnect.
			if (_connectedMachines.Count == 0)
			{
				_circuitFound = false;
				_powerOnTimer = 0;

				// Adjust deep bounds of obstruction.
				this.Body.HalfHeightSubpixel = 2048;
				this.Body.HalfWidthSubpixel = 2048;
				this.Body.CacheDynamicObstructionRect();
			}
		}

		public override void SetIntention()
		{
			// Replenish the relay cooldown timer.
			if (_powerOnTimer > 0)
			{
				_powerOnTimer--;
				
				if (_powerOnTimer == 0)
					_circuitFound = true;
			}
			
			base.SetIntention();
		}

		public override void UpdateGraphics()
		{
			if (_circuitFound)
				Sprite = _connectedSprite;
			else
				Sprite = _disconnectedSprite;
			
			_decal.DrawPosition = this.TopLeftPositionPixel;
			
			base.UpdateGraphics();
		}
		
		public override void Draw()
		{
			_decal.Draw();
			
			base.Draw();
		}
	}
}
