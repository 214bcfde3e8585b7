/*
 * Configures a momentary pressure plate whose relay is set on each press and release. The
 * constructor assigns its own sprites and decals, all rotated to the move direction, then calls
 * SetSprite and InitializeCollisionArea once they exist. The OnPressed and OnReleased overrides
 * play a sound and set the relay locally, with SwitchMode choosing whether pressing powers the
 * relay or cuts it.
 */
using TelraNix.Bastille;
using Microsoft.Xna.Framework;
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Kinematics
{
    class PressurePlateSpringloaded : PressurePlate
    {
        public PressurePlateSpringloaded( int groupID, SwitchModes switchMode, Directions moveDirection, PoweredActorStyles style )
            : base( groupID, switchMode, moveDirection, style )
        {
            PowerOnDelay = 8;
            _staysPressedWithoutCollision = false;
            this.Body.Name = "MomentaryPlate";

            // The relay is only ever set locally below, and remote control of it is switched off.
            Relay.DisableRemoteControl = true;

            UnpressedSprite = GraphicsProvider.CreateSprite(new TileIndex( 4, 3 ));
            UnpressedSprite.Rotation = moveDirection;
            UnpressedSprite.Layer = SpriteLayers.Default;
            PressedSprite = GraphicsProvider.CreateSprite(new TileIndex(5, 3));
            PressedSprite.Layer = SpriteLayers.Default;
            PressedSprite.Rotation = moveDirection;

            UnpressedInactiveSprite = GraphicsProvider.CreateSprite(new TileIndex(2, 3));
            UnpressedInactiveSprite.Layer = SpriteLayers.Default;
            UnpressedInactiveSprite.Rotation = moveDirection;
            PressedInactiveSprite = GraphicsProvider.CreateSprite(new TileIndex(3, 3));
            PressedInactiveSprite.Layer = SpriteLayers.Default;
            PressedInactiveSprite.Rotation = moveDirection;

            // Both powered decals use the same tile, while the unpowered ones use two different
            // tiles, so only the unpowered decals change between pressed and unpressed.
            UnpressedDecal = GraphicsProvider.CreateSprite(new TileIndex(3, 4));
            UnpressedDecal.Rotation = moveDirection;
            PressedDecal = GraphicsProvider.CreateSprite(new TileIndex(3, 4));
            PressedDecal.Rotation = moveDirection;
            PressedUnpoweredDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 4));
            PressedUnpoweredDecal.Rotation = moveDirection;
            UnpressedUnpoweredDecal = GraphicsProvider.CreateSprite(new TileIndex(4, 4));
            UnpressedUnpoweredDecal.Rotation = moveDirection;

            // These two calls run last, after every sprite and decal above has been assigned.
            SetSprite();
            InitializeCollisionArea();
        }

        /// <summary>
        /// False until the first OnReleased call, so that call sets the relay without playing a
        /// sound; every later release plays ButtonDown.
        /// </summary>
        private bool _initialized;
        protected override void OnReleased()
        {
            if (_initialized)
            {
                SoundEffects.ButtonDown.Play();
            }
            _initialized = true;

            // In Off mode a release powers the relay and a press cuts it; in On mode it is the
            // reverse. Any other mode leaves the relay Off on both.
            if (SwitchMode == SwitchModes.Off)
            {
                Relay.SetStateLocally(ConnectionStates.PowerActivated);
            }
            else
            {
                Relay.SetStateLocally(ConnectionStates.Off);
            }
        }

        protected override void OnPressed()
        {
            // Every press plays ButtonUp, without the first-call exception that OnReleased has.
            SoundEffects.ButtonUp.Play();
            if (SwitchMode == SwitchModes.On)
            {
                Relay.SetStateLocally(ConnectionStates.PowerActivated);
            }
            else
            {
                Relay.SetStateLocally(ConnectionStates.Off);
            }
        }
    }
}
