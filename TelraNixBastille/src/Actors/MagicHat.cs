/*
 * Collectible hat that falls under gravity, gives its TypeID item to a goat that touches it, then
 * destroys itself.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    public class MagicHat : KinematicActor
    {
        public readonly int TypeID;

        public MagicHat(int typeID)
            : base(false, false, ClippingModes.ClipsKinematicsOnly)
        {
            // Plasma keeps the base CanDamage of false, so TryDamage never harms the hat.
            Material = Material.Plasma;
            Body.Name = "Magic Hat";
            KinematicBody.AffectedByGravity = true;
            TypeID = typeID;
            Sprite = GraphicsProvider.CreateSprite(new TileIndex(9, 7, 3, 6));
        }

        protected virtual void ObtainItem(Goat player)
        {
            // Destroy only flags the actor and IsExpired is set in a later UpdateGraphics, so this
            // check stops pickups only after that.
            if (IsExpired)
                return;

            player.ObtainItem(TypeID);
        }

        protected override void OnIntersection(Actor collidedActor)
        {
            Goat playerGoat = collidedActor as Goat;
            if (playerGoat != null)
            {
                ObtainItem(playerGoat);
                Destroy();
            }
        }

        public override void SetIntention()
        {

        }
    }
}
