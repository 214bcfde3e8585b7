/*
 * Blast damage zone that keeps dealing damage while overlapping and lasts exactly as long as its 4
 * by 4 burst animation runs.
 */
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    class WarpBurst : DamageZone
    {
        public WarpBurst(Actor attacker)
            :base(attacker, DamageTypes.Blast, true)
        {
            Body.SetDimensions(4, 4);

            PersistentDamage = true;
            Sprite = GraphicsProvider.CreateParticle(BurstTileIndex);

            // Tying lifetime to the animation length removes the zone when the animation finishes.
            var animationTime = BurstTileIndex.AnimationTimeInFrames;

            SetLifeTime(animationTime);
        }

        private static readonly TileIndex BurstTileIndex = new TileIndex(0, 3, 5, 3);
    }


}
