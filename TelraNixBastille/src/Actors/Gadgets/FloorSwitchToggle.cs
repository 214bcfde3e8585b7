/*
 * Builds a pressure plate that stays pressed after contact ends and can be made single use. Tile
 * positions are kept in static fields and turned into sprites and decals in the constructor.
 * OnPressed ignores presses once the plate is already activated. SetSprite chooses the plate
 * sprite from activation and current contact, and the decal from whether the relay has power.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;
using TelraNix.Bastille.Audio;
namespace TelraNix.Bastille.Actors.Gadgets
{
    internal class FloorSwitchToggle : FloorSwitchBase
    {
        private static readonly TileIndex UnpressedTileIndex = new TileIndex(2, 2);
        private static readonly TileIndex PressedTileIndex = new TileIndex(3, 2);
        private static readonly TileIndex UnpressedInactiveTileIndex = new TileIndex(4, 2);
        private static readonly TileIndex PressedInactiveTileIndex = new TileIndex(5, 2);
        private static readonly TileIndex UnpressedDecalTile = new TileIndex(0, 1);
        private static readonly TileIndex PressedDecalTile = new TileIndex(1, 1);
        private static readonly TileIndex UnpressedUnpoweredDecalTile = new TileIndex(2, 1);
        private static readonly TileIndex PressedUnpoweredDecalTile = new TileIndex(3, 1);

        public FloorSwitchToggle(int groupID, SwitchModes switchMode, Directions moveDirection, GadgetStyles style, bool disappearsOnFirstUse)
            : base(groupID, switchMode, moveDirection, style)
        {
            this._singleUse = disappearsOnFirstUse;
            // True, so the plate keeps its pressed state when the pressing body leaves.
            this._staysPressedWithoutCollision = true;
            this.Body.Name = "PressurePlate";

            UnpressedSprite = GraphicsProvider.CreateSprite(UnpressedTileIndex);
            UnpressedSprite.Rotation = moveDirection;
            UnpressedSprite.Layer = SpriteLayers.EnvironmentButtons;
            PressedSprite = GraphicsProvider.CreateSprite(PressedTileIndex);
            PressedSprite.Layer = SpriteLayers.EnvironmentButtons;
            PressedSprite.Rotation = moveDirection;
            UnpressedInactiveSprite = GraphicsProvider.CreateSprite(UnpressedTileIndex);
            UnpressedInactiveSprite.Layer = SpriteLayers.EnvironmentButtons;
            UnpressedInactiveSprite.Rotation = moveDirection;
            PressedInactiveSprite = GraphicsProvider.CreateSprite(PressedInactiveTileIndex);
            PressedInactiveSprite.Layer = SpriteLayers.EnvironmentButtons;
            PressedInactiveSprite.Rotation = moveDirection;

            this.PressedDecal = GraphicsProvider.CreateSprite(PressedDecalTile);
            this.PressedDecal.Rotation = moveDirection;
            this.UnpressedDecal = GraphicsProvider.CreateSprite(UnpressedDecalTile);
            this.UnpressedDecal.Rotation = moveDirection;
            this.UnpressedUnpoweredDecal = GraphicsProvider.CreateSprite(UnpressedUnpoweredDecalTile);
            this.UnpressedUnpoweredDecal.Rotation = moveDirection;
            this.PressedUnpoweredDecal = GraphicsProvider.CreateSprite(PressedUnpoweredDecalTile);
            this.PressedUnpoweredDecal.Rotation = moveDirection;

            // For a single-use plate the pressed look is the inactive one, so while it is held it
            // already shows as spent.
            if (this._singleUse)
                PressedSprite = PressedInactiveSprite;

            this.SetSprite();
            this.InitializeCollisionArea();
        }

        protected override void OnPressed()
        {
            // Once the plate is activated, further presses play no sound and never reach
            // base.OnPressed.
            if (this.AlreadyActivated)
                return;

            // Marks a single-use plate as pressed for good before the base handler runs.
            if (_singleUse)
                _permanentlyPressed = true;

            SoundEffects.ButtonDown.Play();

            base.OnPressed();
        }

        protected override void SetSprite()
        {
            // An activated plate always shows the pressed inactive sprite, but its decal still
            // follows relay power; for example, an activated plate on an unpowered relay shows
            // PressedUnpoweredDecal.
            if (AlreadyActivated)
            {
                Sprite = PressedInactiveSprite;
                if (Relay.HasPower)
                    SetDecal(PressedDecal);
                else
                    SetDecal(PressedUnpoweredDecal);
            }
            else
            {
                // Before activation the plate sprite tracks current contact, but the decal uses
                // only the unpressed variants, picked by relay power.
                if (CurrentlyColliding)
                    Sprite = PressedSprite;
                else
                    Sprite = UnpressedSprite;
                if (Relay.HasPower)
                    SetDecal(UnpressedDecal);
                else
                    SetDecal(UnpressedUnpoweredDecal);
            }
        }
    }
}
