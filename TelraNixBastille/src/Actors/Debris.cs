/*
 * Short-lived falling fragment spawned when things break: it bounces off walls, slows sideways and
 * spins more slowly on each impact, and blinks before expiring. SetIntention counts down Life and
 * an intangibility timer each frame, while the AfterClip handler reacts to wall hits and can
 * switch clipping off for a while.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Bastille.Physics;

namespace TelraNix.Bastille.Actors
{
    public class Debris : DynamicActor
    {
        private int _framesSinceLastClip;
        private int _intangibleTimer;

        public Debris(TileIndex index)
            : base(false, true)
        {
            Sprite = GraphicsProvider.CreateSprite(index);
            Sprite.Layer = SpriteLayers.Debris;

            // Counted in SetIntention calls; the debris is destroyed when it reaches 0.
            Life = 160;
            Body.SetDimensions(2, 2);
            Body.HasZeroMass = true;
            // On a coin toss, a piece starts passing through walls for 60 SetIntention calls.
            if (RNG.RandomCoinToss())
                _intangibleTimer = 60;
            else
                _intangibleTimer = 0;

            Body.AffectedByGravity = true;
            Body.Name = "Debris";
            Body.CannotBeSupported = true;
            DynamicBody.Bounces = true;
            DynamicBody.AfterClip += DynamicBody_AfterClip;
        }

        void DynamicBody_AfterClip(Body body, KinematicBody wall, Directions bumpDirection)
        {
            // The counter is 0 only when no SetIntention ran since the previous clip or since
            // spawning, which means two hits in one frame; clipping is then turned off for 30
            // frames.
            if (_framesSinceLastClip == 0)
            {
                DynamicBody.SuspendClipping = true;
                _intangibleTimer = 30;
            }

            _framesSinceLastClip = 0;
            // Each impact raises the rotation frame delay by one, slowing the spin.
            Sprite.AutoRotateFrameDelay++;

            // Slow down sideways via friction upon every impact.
            DynamicBody.ApplyFriction(MovementAxis.Horizontal, .9f);
        }

        public override void SetIntention()
        {
            // Once the timer drops below zero it is pinned at 0 and clipping is switched back on
            // every frame.
            if (--_intangibleTimer < 0)
            {
                _intangibleTimer = 0;
                DynamicBody.SuspendClipping = false;
            }
            _framesSinceLastClip++;

            // Blink, fade out.
            if (Life < 45)
                Sprite.Invisible = ((Life % 8) < 4);

            // Below 45, Life%8 < 4 hides the sprite, e.g. 43 to 40 hidden and 39 to 36 shown.
            // Destroy only flags the actor, which expires in the next UpdateGraphics.
            if (--Life <= 0)
                Destroy();
        }
    }
}
