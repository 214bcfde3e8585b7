/*
 * Homing soul sprite that flies slowly to its target as a large spinning key with a blue trail,
 * then on contact plays the key-at-door sound, snaps to the target's position and bursts into
 * eight spinning stars.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    class FlyingKeySprite : SoulSprite
    {
        /// <summary>
        /// Eight launch velocities round the compass: index 0 is straight up at -210, axis entries
        /// use 210 and diagonals 128 on each axis.
        /// </summary>
        private int[] starXVelocities = new int[] { 0, 128, 210, 128, 0, -128, -210, -128 };
        private int[] starYVelocities = new int[] { -210, -128, 0, 128, 210, 128, 0, -128 };
        protected Color StarColor = Color.White;

        public FlyingKeySprite(Actor targetActor)
              : base(targetActor)
        {
            Sprite = GraphicsProvider.CreateSprite(new TileIndex(9, 4));
            Sprite.Scale = 2;
            Sprite.AutoRotateDirection = RotationDirections.Clockwise;
            Sprite.AutoRotateFrameDelay = 2;
            Sprite.DrawColor = Color.White;
            Sprite.Layer = SpriteLayers.Debris;
            // Velocity scale 128 and a starting acceleration of 0.003 give a very slow start, for
            // example 128 * 0.003 is about 0.4 on the first frame, capped later by the 256 maximum
            // velocity.
            _velocityScale = 128;
            _acceleration = 0.003f;
            Body.MaxVelocity = 256;
            // Replaces the trail sprites made by the base constructor with blue ones drawn on the
            // background decal layer.
            for (int i = 0; i < _trail.Length; i++)
            {
                _trail[i] = GraphicsProvider.CreateParticle(new TileIndex(12, 8));
                _trail[i].DrawColor = Color.Blue;
                _trail[i].AutoRotateDirection = RotationDirections.Clockwise;
                _trail[i].AutoRotateFrameDelay = 2;
                _trail[i].Invisible = true;
                _trail[i].Layer = SpriteLayers.EnvironmentBackgroundDecals;
            }
        }

        protected override void OnDestroyed()
        {
            SoundEffects.KeyHitDoor.Play();
            // Snapping to the target first makes the stars start from the target rather than from
            // wherever the key touched it.
            Body.WarpTo(TargetActor.ScreenPosition.X, TargetActor.ScreenPosition.Y);

            for (int i = 0; i < starXVelocities.Length; i++)
            {
                var star = CreateStar(i);
                WorldService.AddActor(star);
            }

            base.OnDestroyed();
        }

        private Particle CreateStar(int index)
        {
            var particle = new Particle(new TileIndex(5, 9));
            // Even indices spin clockwise, odd ones counterclockwise.
            particle.Sprite.AutoRotateDirection = index % 2 == 0 ? RotationDirections.Clockwise : RotationDirections.Counterclockwise;
            particle.Sprite.AutoRotateFrameDelay = 2;
            particle.WarpToScreenPosition(Body.XScreenPixels, Body.YScreenPixels);
            particle.SetLife(60);
            particle.Sprite.DrawColor = StarColor;
            particle.Body.HasZeroMass = true;
            // Unlike creature stars these keep collision detection on.
            particle.Body.SetVelocityVector(starXVelocities[index], starYVelocities[index]);

            return particle;
        }
    }
}
