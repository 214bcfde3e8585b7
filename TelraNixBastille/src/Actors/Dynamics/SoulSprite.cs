/*
 * Homing particle that steers toward TargetActor each frame with steadily growing acceleration,
 * leaves a ring of trail sprites behind it and destroys itself either on touching the target or
 * after 150 frames. SetIntention does the steering and lifetime, OnIntersection ends it on contact
 * once a 15-frame activation delay has passed, and UpdateGraphics and Draw place, update and draw
 * the trail before the main sprite.
 */
using System;
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Actors.Dynamics
{
    class SoulSprite : DynamicActor
    {
        private readonly int LifeTimeInFrames = 150;
        /// <summary>
        /// With this value a new trail sprite is placed on every second UpdateGraphics call.
        /// </summary>
        private readonly int TrailDrawFrames = 1;

        int _trailCounter;

        protected float _acceleration;

        /// <summary>
        /// Frames before touching the target can end the sprite, so one spawned on top of its
        /// target is not destroyed at once.
        /// </summary>
        int _activationDelay;

        int _lifeTimer;

        public readonly Actor TargetActor;

        int _trailDrawTimer;

        /// <summary>
        /// Ring buffer of trail sprites; _trailCounter points at the one to place next and wraps
        /// back to 0 after the last.
        /// </summary>
        protected Sprite[] _trail = new Sprite[8];
        protected int _velocityScale = 256;

        public SoulSprite(Actor targetActor)
              : base(true, false)
        {
            TargetActor = targetActor;
            DynamicBody.AffectedByGravity = false;
            DynamicBody.HasZeroMass = true;
            Sprite = GraphicsProvider.CreateParticle(new TileIndex(12, 8));
            Sprite.AutoRotateFrameDelay = 1;
            Sprite.DrawColor = Color.Turquoise;
            Sprite.AutoRotateDirection = RotationDirections.Counterclockwise;
            Sprite.AutoRotateFrameDelay = 1;
            _activationDelay = 15;
            _lifeTimer = LifeTimeInFrames;
            _acceleration = 0.1f;
            Body.MaxVelocity = 768;
            Body.SetDimensions(2, 2);

            for (int i = 0; i < _trail.Length; i++)
            {
                _trail[i] = GraphicsProvider.CreateParticle(new TileIndex(12, 8));
                _trail[i].DrawColor = Sprite.DrawColor;
                _trail[i].AutoRotateDirection = RotationDirections.Counterclockwise;
                _trail[i].AutoRotateFrameDelay = 1;
                _trail[i].Invisible = true;
            }
        }

        public void BounceAwayFromTarget(float scale)
        {
            // Vector points from this sprite to the target and is then negated, so the result
            // points away from it.
            Vector2 bounceVector = TargetActor.ScreenPosition.ToVector2() - ScreenPosition.ToVector2();
            // Sprites on top of the target keep a zero vector and end up with zero velocity.
            if (bounceVector != Vector2.Zero)
            {
                bounceVector.Normalize();
            }
            bounceVector *= -1 * scale;
            // Velocity is the unit direction times scale times 256; a target straight to the right
            // with scale 2 gives (-512, 0).
            Body.SetVelocityVector((int)(bounceVector.X * 256), (int)(bounceVector.Y * 256));
        }

        /// <summary>
        /// Empty override without a base call, so leaving the room triggers nothing for this
        /// sprite.
        /// </summary>
        protected override void Body_LeavingRoom(Body leavingBody, RoomBoundsState myState, Directions leaveDirection)
        {

        }

        protected override void OnIntersection(Actor collidedActor)
        {
            if (_activationDelay == 0 && collidedActor == TargetActor)
            {
                Destroy();
            }

            base.OnIntersection(collidedActor);
        }

        public override void SetIntention()
        {
            if ((_lifeTimer = _lifeTimer - 1) <= 0)
            {
                Destroy();
            }

            if ((_activationDelay = _activationDelay - 1) <= 0)
            {
                _activationDelay = 0;
            }

            Vector2 ourPosition = ScreenPosition.ToVector2();
            Vector2 targetPosition = TargetActor.ScreenPosition.ToVector2();
            // Acceleration is the unit direction to the target times _velocityScale times
            // _acceleration, for example 256 * 0.1 = 25.6 on the first frame.
            Vector2 accelVector = targetPosition - ourPosition;
            if (targetPosition != ourPosition)
            {
                accelVector.Normalize();
            }
            accelVector *= _velocityScale;
            accelVector *= _acceleration;

            // Within 18 pixels of the target friction of 0.8 on both axes damps the speed so the
            // sprite settles instead of orbiting.
            if (Vector2.Distance(TargetActor.ScreenPosition.ToVector2(), ScreenPosition.ToVector2()) < 18)
            {
                Body.ApplyFriction(MovementAxis.Horizontal, .8f);
                Body.ApplyFriction(MovementAxis.Vertical, .8f);
            }
            Body.AdjustVelocity(accelVector);

            // Grows by 0.02 per frame until the cap of 2.0; from 0.1 that takes 95 frames,
            // reaching 256 * 2 = 512.
            _acceleration += 0.02f;

            // In the second half of its life, below 75 frames left, horizontal motion is also
            // damped by 0.9.
            if (_lifeTimer < LifeTimeInFrames / 2)
            {
                Body.ApplyFriction(MovementAxis.Horizontal, .9f);
            }

            if (_acceleration > 2.0f)
            {
                _acceleration = 2.0f;
            }
        }

        public override void UpdateGraphics()
        {
            // Timer goes 0, -1 and is reset to 1, so one trail sprite is placed every two calls
            // and eight sprites cover the last sixteen.
            if ((_trailDrawTimer = _trailDrawTimer - 1) < 0)
            {
                _trailDrawTimer = TrailDrawFrames;
                var s = _trail[_trailCounter];
                s.Invisible = false;
                // Trail sprites are placed at the main sprite's draw position as it stands before
                // base.UpdateGraphics runs.
                s.DrawPosition = Sprite.DrawPosition;
                _trailCounter++;
                if (_trailCounter >= _trail.Length)
                {
                    _trailCounter = 0;
                }
            }
            foreach (var t in _trail)
            {
                t.Update();
            }

            base.UpdateGraphics();
        }

        public override void Draw()
        {
            // Trail is drawn before the main sprite so the sprite appears on top of it.
            foreach (var t in _trail)
            {
                t.Draw();
            }

            base.Draw();
        }
    }
}
