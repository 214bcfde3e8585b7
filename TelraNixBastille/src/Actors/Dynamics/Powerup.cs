/*
 * Builds the pickup items that grant the player a new ability. A static factory maps each of four
 * thing types to a display name and a sprite tile, and the private constructor means every
 * instance comes through that factory.
 */
using TelraNix.Bastille.Actors;
using TelraNix.Engine;

namespace TelraNix.Bastille.Actors.Dynamics {
    /// <summary>
    /// Powerup item that grants the player a new ability.
    /// </summary>
    class Powerup : PickupItem {
        public static Powerup CreateFromThingType(ThingTypes thingType) {
            switch (thingType) {
                case ThingTypes.DashItem:
                    return new Powerup(thingType, "Spirit of Ram", new TileIndex(2, 15, 2, 8));
                case ThingTypes.DoubleJumpItem:
                    return new Powerup(thingType, "Double Jump", new TileIndex(4, 14, 2, 8));
                case ThingTypes.SummonScarabItem:
                    return new Powerup(thingType, "A Friendly Mouse", new TileIndex(6, 14, 2, 8));
                case ThingTypes.TeleportationItem:
                    return new Powerup(thingType, "Magic Hat", new TileIndex(9, 7, 3, 6));
                default:
                    // Any other thing type is not a powerup, so construction fails here instead of
                    // producing an item with no name or sprite.
                    throw new System.InvalidOperationException("Cannot instantiate powerup of type: " + thingType);
            }
        }


        private Powerup(ThingTypes thingType, string name, TileIndex tileIndex) : base((int)thingType) {
            this.Name = name;
            this.Sprite = GraphicsProvider.CreateSprite(tileIndex);
        }
    }
}
