/*
 * Drives a scarab-type enemy that carries an invisible saw blade damage zone, creating the blade
 * on its first SetIntention and warping it onto itself every frame before the inherited logic
 * runs. When destroyed it removes the blade, shows a double-size explosion particle at its screen
 * position, plays the explosion sound and throws four pieces of debris.
 */
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    partial class BuzzSaw : Scarab
    {
        private SawBlade _blade;
        /// <summary>
        /// Reset to zero whenever the body clips to a floor.
        /// </summary>
        private int _iceClipCounter;

        protected override void OnDestroyed()
        {
            if (_blade != null)
                _blade.Destroy();
            // The explosion particle ignores collisions so it stays where it is spawned and only
            // plays out its animation.
            var particle = new Particle(new TileIndex(0, 5, 7, 3));
            particle.Body.SuspendCollisionDetection = true;
            particle.DoubleSize = true;
            particle.WarpToScreenPosition(Body.XScreenPixels, Body.YScreenPixels);
            WorldService.AddActor(particle);
          
            Destroy();

            // Explode into fragments.
            if (_blade != null)
                _blade.Destroy();
            SoundEffects.Explosion.Play();
            // The four debris calls mirror each other: x is -256 or 256, paired with y of -768 or
            // 128.
            SpawnDebris(-256, -768);
            SpawnDebris(-256, 128);
            SpawnDebris(256, -768);
            SpawnDebris(256, 128);

            base.OnDestroyed();
        }
        
        /// <summary>
        /// Blast damage zone that stays with the saw; it is never drawn, has no mass so it does not
        /// push or weigh on the saw's body, and keeps dealing damage while overlapping.
        /// </summary>
        class SawBlade : DamageZone
        {
            public SawBlade(Actor attacker)
                :base(attacker, DamageTypes.Blast, true)
            {
                this.Material = Actors.Material.Metal;
                this.Sprite = GraphicsProvider.CreateCreatureSprite(new TileIndex(1, 7));
                this.Sprite.Invisible = true;
                Sprite.Layer = SpriteLayers.Sawblades;
                Body.SetDimensions(7, 7);
                Body.HasZeroMass = true;

                PersistentDamage = true;

                DynamicBody.HatesIce = true;
            }

            protected override void OnDestroyed()
            {
                base.OnDestroyed();
            }
        }

        protected override void ClipToFloor(Directions direction)
        {
            _iceClipCounter = 0;
            base.ClipToFloor(direction);
        }
        
        /// <summary>
        /// Overrides without calling the base, so the inherited grip-losing behaviour never runs
        /// for this actor.
        /// </summary>
        protected override void LoseGrip()
        {

            if(!DynamicBody.IsSupported)
            {
                return;
            }
        }


        public override void SetIntention()
        {
            // The blade is created lazily and kept in the field, so only one blade is ever added
            // to the world per saw.
            if (_blade == null)
            {
                _blade = new SawBlade(this);
                WorldService.AddActor(_blade);
            }

            // Moving the blade before base.SetIntention keeps it on the saw's position before the
            // saw decides its own movement for the frame.
            _blade.WarpToMyPosition(this);
             


            base.SetIntention();
        }

    }
}
