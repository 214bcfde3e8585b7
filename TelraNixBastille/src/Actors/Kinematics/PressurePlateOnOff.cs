/*
 * A pressure plate whose sprite shows whether it is pressed, used up or touched, and whose decal
 * shows relay power. The constructor builds every sprite and decal up front, each rotated to the
 * plate's direction, and then SetSprite picks among them. OnPressed plays the button sound and
 * passes control to the base plate unless the plate is already activated. Single-use plates latch
 * permanently pressed on their first press.
 */
namespace TelraNix.Bastille.Actors.Kinematics
{
    using Microsoft.Xna.Framework;
    using Engine;

    internal class PressurePlateOnOff : PressurePlate
    {
        private static readonly TileIndex UnpressedTileIndex = new TileIndex(2, 2);

        private static readonly TileIndex PressedTileIndex = new TileIndex(3, 2);

        private static readonly TileIndex UnpressedInactiveTileIndex = new TileIndex(4, 2);

        private static readonly TileIndex PressedInactiveTileIndex = new TileIndex(5, 2);

        private static readonly TileIndex UnpressedDecalTile = new TileIndex(0, 1);

        private static readonly TileIndex PressedDecalTile = new TileIndex(1, 1);

        private static readonly TileIndex UnpressedUnpoweredDecalTile = new TileIndex(2, 1);

        private static readonly TileIndex PressedUnpoweredDecalTile = new TileIndex(3, 1);

        public PressurePlateOnOff(
            int groupID,
            SwitchModes switchMode,
            Directions moveDirection,
            PoweredActorStyles style,
            bool disappearsOnFirstUse) :
                base(groupID, switchMode, moveDirection, style)
        {
            _singleUse = disappearsOnFirstUse;
            _staysPressedWithoutCollision = true;
            Body.Name = "PressurePlate";
            // Each state gets its own sprite instance on the switch layer, rotated to the plate's
            // direction; the decals get only a rotation.
            UnpressedSprite = GraphicsProvider.CreateSprite(UnpressedTileIndex);
            UnpressedSprite.Rotation = moveDirection;
            UnpressedSprite.Layer = SpriteLayers.ActorSwitch;
            PressedSprite = GraphicsProvider.CreateSprite(PressedTileIndex);
            PressedSprite.Layer = SpriteLayers.ActorSwitch;
            PressedSprite.Rotation = moveDirection;
            UnpressedInactiveSprite = GraphicsProvider.CreateSprite(UnpressedTileIndex);
            UnpressedInactiveSprite.Layer = SpriteLayers.ActorSwitch;
            UnpressedInactiveSprite.Rotation = moveDirection;
            PressedInactiveSprite = GraphicsProvider.CreateSprite(PressedInactiveTileIndex);
            PressedInactiveSprite.Layer = SpriteLayers.ActorSwitch;
            PressedInactiveSprite.Rotation = moveDirection;
            PressedDecal = GraphicsProvider.CreateSprite(PressedDecalTile);
            PressedDecal.Rotation = moveDirection;
            UnpressedDecal = GraphicsProvider.CreateSprite(UnpressedDecalTile);
            UnpressedDecal.Rotation = moveDirection;
            UnpressedUnpoweredDecal = GraphicsProvider.CreateSprite(UnpressedUnpoweredDecalTile);
            UnpressedUnpoweredDecal.Rotation = moveDirection;
            PressedUnpoweredDecal = GraphicsProvider.CreateSprite(PressedUnpoweredDecalTile);
            PressedUnpoweredDecal.Rotation = moveDirection;

            // A single-use plate draws its pressed state with the inactive art, so the moment it
            // is pressed it already looks spent.
            if (_singleUse)
            {
                PressedSprite = PressedInactiveSprite;
            }

            // SetSprite reads the sprite fields, so it must come after they are created and after
            // the single-use swap above.
            SetSprite();
            InitializeCollisionArea();
        }

        protected override void OnPressed()
        {
            // Presses after activation are ignored, with no sound and no base handling.
            if (AlreadyActivated)
            {
                return;
            }

            if (_singleUse)
            {
                // Latches the plate before the base press logic runs.
                _permanentlyPressed = true;
            }

            SoundEffects.ButtonDown.Play();
            base.OnPressed();
        }

        protected override void SetSprite()
        {
            // An activated plate always shows the pressed inactive art, whatever is touching it;
            // only the decal still follows power.
            if (AlreadyActivated)
            {
                Sprite = PressedInactiveSprite;

                if (Relay.HasPower)
                {
                    SetDecal(PressedDecal);
                }
                else
                {
                    SetDecal(PressedUnpoweredDecal);
                }

                return;
            }

            // Otherwise the art follows live contact, and the decal picks between the powered and
            // unpowered unpressed versions.
            if (CurrentlyColliding)
            {
                Sprite = PressedSprite;
            }
            else
            {
                Sprite = UnpressedSprite;
            }

            if (Relay.HasPower)
            {
                SetDecal(UnpressedDecal);
            }
            else
            {
                SetDecal(UnpressedUnpoweredDecal);
            }
        }
    }
}
