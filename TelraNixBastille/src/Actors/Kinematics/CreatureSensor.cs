/*
 * A sensor that only the player can trigger, and that latches pressed and then stays that way.
 * SetSprite picks the body sprite from the latch and AlreadyActivated, and the decal from the
 * relay's power. SetIntention notes that the sensor has been seen unactivated. ValidateIntention
 * then latches it once it becomes activated. After latching, a flame particle is updated and drawn
 * ahead of the base sprite.
 */
using System;
using TelraNix.Engine;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Actors.Kinematics
{
    class CreatureSensor : Button
    {
        private Sprite _flame;
        private Sprite _activeDecal;
        private Sprite _inactiveDecal;
        private Sprite _unpressedInactiveSprite;
        /// <summary>
        /// Gate for latching in ValidateIntention.
        /// </summary>
        private Boolean _hasBeenReady;

        public CreatureSensor(Int32 groupId, SwitchModes switchMode, PoweredActorStyles style)
            : base(groupId, switchMode, false, style)
        {
            OnlyDetectPlayer = true;
            KinematicBody.SetDimensions(4, 4);

            UnpressedSprite = GraphicsProvider.CreateSprite(new TileIndex(7, 0));
              UnpressedSprite.Layer = SpriteLayers.BlockGraphics;

            _unpressedInactiveSprite = GraphicsProvider.CreateSprite(new TileIndex(8, 0));
              _unpressedInactiveSprite.Layer = SpriteLayers.BlockGraphics;

            PressedSprite = GraphicsProvider.CreateSprite(new TileIndex(9, 0));
              PressedSprite.Layer = SpriteLayers.BlockGraphics;

            _activeDecal = GraphicsProvider.CreateSprite(new TileIndex(10, 0));
            _inactiveDecal = GraphicsProvider.CreateSprite(new TileIndex(11, 0));

            // Only the Off mode starts not ready. Such a sensor must first be seen unactivated in
            // SetIntention before ValidateIntention will latch it.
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
            if (AlreadyActivated)
            {
                return;
            }

            SoundEffects.Skull.Play();
            _permanentlyPressed = true;

            // The relay is driven opposite to the switch mode: mode On cuts power, and any other
            // mode supplies it.
            if (SwitchMode == SwitchModes.On)
            {
                Relay.SetStateLocally(ConnectionStates.Unpowered);
            }
            else
            {
                Relay.SetStateLocally(ConnectionStates.Powered);
            }

            base.OnPressed();
        }

        protected override void SetSprite()
        {

            // Trace: activated but not latched gives the inactive unpressed sprite, latched gives
            // PressedSprite, and neither gives UnpressedSprite.
            if (!(AlreadyActivated && !_permanentlyPressed))
            {
                _sprite = (_permanentlyPressed ? PressedSprite : UnpressedSprite);
            }
            else
            {
                _sprite = _unpressedInactiveSprite;
            }

            if (Relay.HasPower)
            {
                base.SetDecal(_activeDecal);
            }
            else
            {
                base.SetDecal(_inactiveDecal);
            }
        }

        public override void SetIntention()
        {
            if (!AlreadyActivated && !_permanentlyPressed)
            {
                _hasBeenReady = true;
            }

            base.SetIntention();
        }

        public override void ValidateIntention()
        {
            // The flame is created once, on the first validation after latching, at the sprite's
            // current draw position. The Cloud style never gets one.
            if (_permanentlyPressed && Style != PoweredActorStyles.Cloud && _flame == null)
            {
                _flame = GraphicsProvider.CreateParticle(new TileIndex(0, 9, 4, 6));
                  _flame.Layer = SpriteLayers.BlockGraphics + 1;
                  _flame.DrawPosition = new Point(Sprite.DrawPosition.X, Sprite.DrawPosition.Y);
            }
            
            // A latched sensor skips base validation entirely, so it never reverts.
            if (_permanentlyPressed)
            {
                return;
            }

            // Latching needs both an earlier ready observation and activation now.
            if (_hasBeenReady && AlreadyActivated)
            {
                _permanentlyPressed = true;
            }

            base.ValidateIntention();
        }

        public override void UpdateGraphics()
        {
            if (_flame != null)
            {
                _flame.Update();
            }

            base.UpdateGraphics();
        }

        public override void Draw()
        {
            if (_flame != null)
            {
                _flame.Draw();
            }

            base.Draw();
        }
    }
}
