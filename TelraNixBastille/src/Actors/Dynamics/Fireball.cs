/*
 * Fire projectile that moves in one direction and bursts into a small flame particle when it ends.
 * Hitting a wall records the position just before clipping, suspends collisions and destroys it;
 * OnDestroyed then spawns the burst there, or at the current position if it timed out after 240
 * frames.
 */
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    class Fireball : DamageZone
    {
        private static readonly TileIndex FireTileIndex = new TileIndex(0, 7, 4, 4);
        private static readonly TileIndex BurstTileIndex = new TileIndex(0, 8, 4, 6);
        private readonly Directions FireDirection;

        public Fireball(Actor attacker, Directions fireDirection)
            : base(attacker, DamageTypes.Fire, false)
        {
            Sprite = GraphicsProvider.CreateParticle(FireTileIndex);

            FireDirection = fireDirection;
            // Left and Up both flip the sprite, so vertical shots, rotated to Left below, point
            // the right way.
            if (fireDirection == Directions.Left || fireDirection == Directions.Up)
            {
                Sprite.SpriteEffect = SpriteEffects.FlipHorizontally;
            }

            if (fireDirection == Directions.Down || fireDirection == Directions.Up)
            {
                Sprite.Rotation = Directions.Left;
            }

            Body.SetMinimumVelocity(fireDirection, 512);
            SetLifeTime(240);
            DynamicBody.BeforeClip += new ClipEventHandler(DynamicBody_BeforeClip);

            PersistentDamage = false;
        }

        /// <summary>
        /// An X of -100 marks that no end position has been recorded yet.
        /// </summary>
        Point _destroyedPosition = new Point(-100, -100);
        void DynamicBody_BeforeClip(Body body, KinematicBody wall, Directions bumpDirection)
        {
            // Only the first clip is recorded, so further clips in the same step cannot move the
            // burst.
            if (_destroyedPosition.X == -100)
            {
                _destroyedPosition = body.PositionPixel;
            }
            // Suspending collisions stops more clip events from reaching this already destroyed
            // fireball.
            Body.SuspendCollisionDetection = true;
            Destroy();
        }

        protected override void OnDestroyed()
        {
            if (_destroyedPosition.X == -100)
                _destroyedPosition = Body.PositionPixel;
            var particle = new Particle(BurstTileIndex);
            particle.WarpToScreenPosition(_destroyedPosition);
            particle.Body.SuspendCollisionDetection = true;
            // The burst always drifts upward at 64 and, except for upward shots, also drifts along
            // the shot direction.
            particle.Body.SetMinimumVelocity(Directions.Up, 64);
            if (FireDirection != Directions.Up)
            {
                particle.Body.SetMinimumVelocity(FireDirection, 64);
            }
            if (FireDirection == Directions.Left || FireDirection == Directions.Up)
            {
                particle.Sprite.SpriteEffect = SpriteEffects.FlipHorizontally;
            }
            WorldService.AddActor(particle);

            base.OnDestroyed();
        }
    }
}
