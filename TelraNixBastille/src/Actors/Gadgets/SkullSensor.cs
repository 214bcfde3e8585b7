/*
 * A one-shot switch that only the player can press. A press plays a sound, locks the sensor
 * pressed for good, and sets its relay state locally: floating connected in On mode, floating
 * disconnected in Off mode. Once locked, ValidateIntention adds a flame particle unless the style
 * is hidden, and it no longer runs the base press machine. The sensor also locks itself when its
 * relay becomes activated after SetIntention has seen it ready, meaning not yet activated.
 */
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Gadgets
{
	partial class SkullSensor : Switch
	{
		private Sprite _flame;
		
		private Sprite _activeDecal;
		private Sprite _inactiveDecal;
		private Sprite _unpressedInactiveSprite;

		private bool _hasBeenReady;

		public SkullSensor(int groupId, SwitchModes switchMode, GadgetStyles style)
			: base(groupId, switchMode, style)
		{
			OnlyDetectPlayer = true;
			KinematicBody.SetDimensions(4, 4);

			UnpressedSprite = GraphicsProvider.CreateSprite(TileIndex_SkullSensor);
			UnpressedSprite.Layer = SpriteLayers.EnvironmentGears;

			_unpressedInactiveSprite = GraphicsProvider.CreateSprite(TileIndex_SkullSensorInactive);
			_unpressedInactiveSprite.Layer = SpriteLayers.EnvironmentGears;

			PressedSprite = GraphicsProvider.CreateSprite(TileIndex_SkullSensorBurning);
			PressedSprite.Layer = SpriteLayers.EnvironmentGears;

		   _activeDecal = GraphicsProvider.CreateSprite(TileIndex_SkullSensorDecal);
		   _inactiveDecal = GraphicsProvider.CreateSprite(TileIndex_SkullSensorDecalPowerOff);

		   // Off mode starts not ready, so a relay already activated at load does not lock the
		   // sensor until SetIntention first sees it not activated.
		   if (switchMode == SwitchModes.Off)
		   {
		        _hasBeenReady = false;
		   }
		   else
		   {
		        _hasBeenReady = true;
		   }

			SetSprite();
		}

		protected override void OnPressed()
		{
			// Pressing while the relay is already activated does nothing: no sound, no lock and no
			// Activated event.
			if (AlreadyActivated)
				return;

			SoundEffects.Skull.Play();
			_permanentlyPressed = true;
			if (SwitchMode == SwitchModes.On)
			{
				Relay.SetStateLocally(ConnectionStates.ConnectedFloating);
			}
			else
			{
				Relay.SetStateLocally(ConnectionStates.DisconnectedFloating);
			}

			base.OnPressed();
		}

		protected override void SetSprite()
		{
			// An activated relay on an unlocked sensor shows the inactive skull; otherwise the
			// sensor shows pressed when locked and plain when not.
			if (!AlreadyActivated || _permanentlyPressed)
			{
				Sprite = !_permanentlyPressed ? UnpressedSprite : PressedSprite;
			}
			else
			{
				Sprite = _unpressedInactiveSprite;
			}
			if (Relay.HasPower)
			{
				SetDecal(_activeDecal);
			}
			else
			{
				SetDecal(_inactiveDecal);
			}
		}

		public override void SetIntention()
		{
			if(!AlreadyActivated && !_permanentlyPressed)
			{
				_hasBeenReady = true;
			}

			base.SetIntention();
		}

		public override void ValidateIntention()
		{
			if (_permanentlyPressed && Style != GadgetStyles.Hidden && _flame == null)
			{
				_flame = GraphicsProvider.CreateParticle(TileIndex_SkullSensorFirePartial);
				_flame.Layer = SpriteLayers.EnvironmentBehindGears;
				_flame.DrawPosition = Sprite.DrawPosition;
			}

			// A locked sensor skips the base state machine, so OnPressed cannot fire again.
			if (_permanentlyPressed)
				return;

	        if (_hasBeenReady && (AlreadyActivated))
	        {
	            _permanentlyPressed = true;
	        }

			base.ValidateIntention();
		}

		public override void UpdateGraphics()
		{
			if(_flame != null)
				_flame.Update();
			base.UpdateGraphics();
		}

		public override void Draw()
		{
			if(_flame != null)
				_flame.Draw();
			base.Draw();
		}
	}
}
