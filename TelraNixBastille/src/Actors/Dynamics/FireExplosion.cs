/*
 * Fire damage zone that flies in a given direction at a minimum speed of 512 with a flame sprite
 * rotated to match, living for 28 frames.
 */
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    class FireExplosion : DamageZone
    {
        public FireExplosion(Actor attacker, Directions d)
              : base(attacker, DamageTypes.Fire, false)
        {
            Sprite = GraphicsProvider.CreateParticle(FlameTileIndex);
            Sprite.Rotation = d;

            SetLifeTime(28);
            Body.SetMinimumVelocity(d, 512);
        }

        private static readonly TileIndex FlameTileIndex = new TileIndex(0, 9, 4, 4);
    }
}
