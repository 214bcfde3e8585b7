/*
 * Builds a floor switch whose relay follows whether something is on the plate right now. Pressing
 * and releasing each lock the relay to a state chosen by the switch mode, and the plate does not
 * stay pressed once contact ends. The constructor sets up the pressed, unpressed and inactive
 * sprites and the powered and unpowered decals, all rotated to the move direction. It then shows
 * the current sprite and builds the collision area.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;
using TelraNix.Bastille.Audio;
namespace TelraNix.Bastille.Actors.Gadgets
{
    internal class FloorSwitchSpring : FloorSwitchBase
    {
        private bool _initialized;

        public FloorSwitchSpring(int groupID, SwitchModes switchMode, Directions moveDirection, GadgetStyles style)
            : base(groupID, switchMode, moveDirection, style)
        {
            this.PowerOnDelay = 8;
            // False here, unlike the toggle plate, so the pressed state is not kept once nothing
            // touches the plate.
            this._staysPressedWithoutCollision = false;

            this.Body.Name = "Spring Plate";
            Relay.DisableRemoteControl = true; //anything sitting on this gadget is spring loaded so distance doesn't matter

            this.UnpressedSprite = GraphicsProvider.CreateSprite(new TileIndex(4, 3));
            this.UnpressedSprite.Rotation = moveDirection;
            this.UnpressedSprite.Layer = SpriteLayers.EnvironmentButtons;
            this.PressedSprite = GraphicsProvider.CreateSprite(new TileIndex(5, 3));
            this.PressedSprite.Layer = SpriteLayers.EnvironmentButtons;
            this.PressedSprite.Rotation = moveDirection;
            this.UnpressedInactiveSprite = GraphicsProvider.CreateSprite(new TileIndex(2, 3));
            this.UnpressedInactiveSprite.Layer = SpriteLayers.EnvironmentButtons;
            this.UnpressedInactiveSprite.Rotation = moveDirection;
            this.PressedInactiveSprite = GraphicsProvider.CreateSprite(new TileIndex(3, 3));
            this.PressedInactiveSprite.Layer = SpriteLayers.EnvironmentButtons;
            this.PressedInactiveSprite.Rotation = moveDirection;

            this.UnpressedDecal = GraphicsProvider.CreateSprite(new TileIndex(3, 4));
            this.UnpressedDecal.Rotation = moveDirection;
            this.PressedDecal = GraphicsProvider.CreateSprite(new TileIndex(3, 4));
            this.PressedDecal.Rotation = moveDirection;
            this.PressedUnpoweredDecal = GraphicsProvider.CreateSprite(new TileIndex(5, 4));
            this.PressedUnpoweredDecal.Rotation = moveDirection;
            this.UnpressedUnpoweredDecal = GraphicsProvider.CreateSprite(new TileIndex(4, 4));
            this.UnpressedUnpoweredDecal.Rotation = moveDirection;

            this.SetSprite();
            this.InitializeCollisionArea();
        }

        protected override void OnReleased()
        {
            // The first OnReleased call plays no sound; each later call plays one.
            if (_initialized)
                SoundEffects.ButtonDown.Play();
            _initialized = true;

            // Both handlers set locked states, so Relay.PowerOn and PowerDown cannot override this
            // switch. In Off mode the relay is connected while released; in On mode it is
            // connected while pressed.
            if (this.SwitchMode == SwitchModes.Off)
                Relay.SetStateLocally(ConnectionStates.ConnectedLocked);
            else
                Relay.SetStateLocally(ConnectionStates.DisconnectedLocked);
        }
        protected override void OnPressed()
        {
            SoundEffects.ButtonUp.Play();

            if (this.SwitchMode == SwitchModes.On)
                Relay.SetStateLocally(ConnectionStates.ConnectedLocked);
            else
                Relay.SetStateLocally(ConnectionStates.DisconnectedLocked);
        }
    }
}
