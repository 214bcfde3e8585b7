/*
 * Base for walking, jumping creatures: each frame SetIntention checks for being overlapped by
 * clipping kinematic actors and kills the creature if crushed or stuck too long, counts down stun
 * and runs AI when no controller is attached. ValidateIntention then settles pose and support
 * flags from the body's state, and UpdateGraphics picks the sprite for the current pose from
 * AnimationTable, flips it by facing and blinks it while flashing. The walking, stun, flash and
 * intersection timers are all counted in frames and shared between these three methods.
 * Destruction scatters eight star particles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Input;
using TelraNix.Bastille.Physics;
using Microsoft.Xna.Framework.Graphics;
namespace TelraNix.Bastille.Actors.Dynamics
{
    public abstract partial class Creature : DynamicActor
    {
        public EntityController MyController { get; set; }
        /// <summary>
        /// With no controller assigned the creature is driven by MoveWithAI from SetIntention.
        /// </summary>
        public bool UseAIControl { get { return MyController == null; } }

        protected int SquishTolerancePixels;

        private int _flashTimer;
        private int _stunTimer;

        /// <summary>
        /// Must hold an entry for every pose the creature can reach, since UpdateGraphics indexes
        /// it by Pose directly.
        /// </summary>
        protected Dictionary<CreaturePoses, Sprite> AnimationTable = new Dictionary<CreaturePoses, Sprite>();

        // Movement
        protected int WalkVelocityMax = Constants.DefaultCreatureWalkVelocityMax;

        protected int WalkAcceleration = Constants.DefaultCreatureWalkAcceleration;
        protected int AirControlAcceleration = Constants.DefaultCreatureAirControlAcceleration;

        protected int JumpVelocity = Constants.DefaultCreatureJumpVelocity;

        public Directions Facing { get; set; }
        /// <summary>
        /// Set to 2 by each walk and lowered by one in each ValidateIntention, so Walking falls
        /// back to Idle once walking stops being requested.
        /// </summary>
        private int _walkingTimer;

        public CreaturePoses Pose { get; protected set; }

        protected int _attackTimer;
        protected int AttackDelay = Constants.DefaultCreatureAttackDelay;

        /// <summary>
        /// Frames left before a creature that keeps overlapping a clipping actor is destroyed;
        /// refilled to Constants.IntersectingDeathTime on every frame without overlap.
        /// </summary>
        private int _intersectingDeathTimer;
        private bool _intersectingThisFrame;
        private int _intersectingFrameCounter;
        /// <summary>
        /// Last pixel position seen on a frame without overlap; used both to judge crushing and as
        /// the draw position while overlapping.
        /// </summary>
        protected Point _lastNonIntersectingPosition { get; private set; }

        /// <summary>
        /// Together with the y table these give eight launch velocities going round the compass:
        /// index 0 is (0, -210), index 2 is (210, 0), index 4 is (0, 210), with diagonals at 128 on
        /// each axis.
        /// </summary>
        private int[] starXVelocities = new int[] { 0, 128, 210, 128, 0, -128, -210, -128 };
        private int[] starYVelocities = new int[] { -210, -128, 0, 128, 210, 128, 0, -128 };

        protected Color StarColor = Color.White;

        protected Creature()
            :base(false, false)
        {
            this.Material = Actors.Material.Flesh;

            Body.Name = "Creature";

            Facing = Directions.Right;
            Pose = CreaturePoses.Falling;

            Body.SetDimensions(6, 6);
            TileOffset = new Point(8, 10);
            OffsetWithinCellForMapPlacement = new Point(0, 2);
            Life = 1;
        }

        public void FallAsleep()
        {
            Pose = CreaturePoses.Sleeping;
        }

        public bool IsWalking 
        {
            get
            {
                return _walkingTimer > 0;
            }
        }

        public virtual void MoveForward()
        {
            WalkLaterally(Facing);
        }

        public virtual void WalkLaterally(Directions moveDirection)
        {
            // Only Left and Right are walk requests; any other direction is ignored.
            if (moveDirection != Directions.Left && moveDirection != Directions.Right)
            {
                return;
            }
            if (!CanMove)
            {
                return;
            }

            Facing = moveDirection;
            _walkingTimer = 2;
            // The lateral request is turned into a world direction from where the feet point, so a
            // creature clinging to a wall walks along the wall.
            Directions worldDirection = GetDirectionFromFeetOrientation(Body.FeetDirection, moveDirection);

            // Surfaces with friction above 0.90 cut acceleration to a quarter by integer division,
            // for example 10 becomes 2, while the speed cap stays the same.
            if (DynamicBody.SupportingBody != null && DynamicBody.SupportingBody.SurfaceFriction > 0.90f)
            {
                DynamicBody.Accelerate(worldDirection, WalkAcceleration / 4, WalkVelocityMax);
            }
            else
            {
                DynamicBody.Accelerate(worldDirection, WalkAcceleration, WalkVelocityMax);
            }

            // Walking is only shown on the ground and never replaces a jump pose.
            if (DynamicBody.IsSupported && Pose != CreaturePoses.Jumping)
            {
                Pose = CreaturePoses.Walking;
            }
        }

        protected override void OnIntersection(Actor collidedActor)
        {
            // Only kinematic actors whose clipper clips dynamics count as overlaps; everything
            // else is left to other handlers.
            var clipActor = collidedActor as KinematicActor;
            if (clipActor == null)
            {
                return;
            }

            if (!clipActor.KinematicBody.Clipper.ClipsDynamics)
            {
                return;
            }

            _intersectingThisFrame = true;
        }

        public override void SetIntention()
        {
            // Overlapping this frame: the body is stopped on both axes, switched to orientation
            // collision mode, and the death timer drops by one, destroying the creature once it
            // goes below zero.
            if (_intersectingThisFrame)
            {
                DynamicBody.IsUsingOrientationCollisionMode = true;
                DynamicBody.Halt(MovementAxis.Horizontal);
                DynamicBody.Halt(MovementAxis.Vertical);
                _intersectingThisFrame = false;
                if ((_intersectingDeathTimer = _intersectingDeathTimer - 1) < 0)
                {
                    Destroy();
                    DebugHud.Log("intersecting death timeout!");
                }
            }
            else
            {

                // The timer differs from its full value only if the previous frames overlapped, so
                // this checks how far the creature was moved out of the overlap.
                if (_intersectingDeathTimer != Constants.IntersectingDeathTime && _lastNonIntersectingPosition != Point.Zero)
                {
                    // Tolerance shrinks the longer the overlap lasted; with, say, 2 frames left
                    // and a tolerance distance of 4, a move of more than 6 pixels on either axis
                    // counts as crushed.
                    var tolerance = _intersectingDeathTimer + Constants.SquishToleranceDistance;
                    
                    var xDifference = Math.Abs(DynamicBody.PositionPixel.X - _lastNonIntersectingPosition.X);
                    var yDifference = Math.Abs(DynamicBody.PositionPixel.Y - _lastNonIntersectingPosition.Y);
                    if (xDifference > tolerance || yDifference > tolerance)
                    {
                        // Warping back first makes the destruction effects appear where the
                        // creature was last free.
                        Body.WarpTo(_lastNonIntersectingPosition.X, _lastNonIntersectingPosition.Y);
                        Destroy();
                        DebugHud.Log("Crushed!");
                    }
                }

                _intersectingDeathTimer = Constants.IntersectingDeathTime;
                _lastNonIntersectingPosition = Body.PositionPixel;
                DynamicBody.IsUsingOrientationCollisionMode = false;
            }

            if (Life <= 0)
            {
                Destroy();
            }

            // Stun counts down one per frame and is held at zero.
            if ((_stunTimer = _stunTimer - 1) < 0)
            {
                _stunTimer = 0;
            }

            // Dashing and teleporting poses block AI steering as well as player control.
            if (CanBeControlled && UseAIControl)
            {
                MoveWithAI();
            }
        }

        public override void WarpToScreenPosition(int x, int y)
        {
            base.WarpToScreenPosition(x, y);
            // Recording the new position keeps a warp from being taken for a crushing push on the
            // next frame.
            _lastNonIntersectingPosition = ScreenPosition;
        }

        protected virtual bool CanBeControlled
        {
            get
            {
                if (Pose == CreaturePoses.Dashing)
                {
                    return false;
                }
                if (Pose == CreaturePoses.Teleporting)
                {
                    return false;
                }

                return true;
            }
        }

        protected virtual void OnLand()
        {

        }

        public override void ValidateIntention()
        {
            // Decrement happens before the test, so a timer of 2 set by a walk survives one call
            // and reaches zero on the next call unless the walk is repeated.
            if ((_walkingTimer = _walkingTimer - 1) <= 0)
            {
                _walkingTimer = 0;
                if (Pose == CreaturePoses.Walking)
                {
                    Pose = CreaturePoses.Idle;
                }
            }

            // Wall zoomers keep whatever gravity setting they have; every other creature has
            // gravity forced back on each frame.
            if (!DynamicBody.IsWallZoomer)
            {
                DynamicBody.AffectedByGravity = true;
            }

            switch (Pose)
            {
                case CreaturePoses.Falling:
                    if (DynamicBody.IsSupported)
                    {
                        Pose = CreaturePoses.Idle;
                    }
                    break;
            }

            // During jumps and dashes the body may not be held up by the ground, so the upward
            // motion is not cancelled by landing.
            if (Pose == CreaturePoses.Jumping || Pose == CreaturePoses.Dashing)
            {
                DynamicBody.CannotBeSupported = true;
            }
            else
            {
                DynamicBody.CannotBeSupported = false;
            }

            if (DynamicBody.IsSupported)
            {
                // OnSupported fires once per landing, on the first supported frame after an
                // unsupported one.
                if (!DynamicBody.WasSupportedLastFrame)
                {
                    OnSupported();
                }
            }
            else if (Pose == CreaturePoses.Unset)
            {
                Pose = CreaturePoses.Falling;
            }

            base.ValidateIntention();
        }

        protected virtual void OnSupported()
        {

        }

        public void Stun(int frames)
        {
            // A shorter stun never cuts an active longer one.
            if (frames > _stunTimer)
            {
                _stunTimer = frames;
            }
        }

        protected virtual bool CanMove
        { 
            get
            {
                if (_stunTimer > 0)
                {
                    return false;
                }

                switch (Pose)
                {
                    case CreaturePoses.Dashing:
                    case CreaturePoses.Teleporting:
                        return false;
                }

                return true;
            }
        }

        public void Flash(int frames)
        {
            _flashTimer = frames;
        }

        protected override void OnDestroyed()
        {
            // Sparkle stars!
            for (int i = 0; i < starXVelocities.Length; i++)
            {
                // One star per table entry, eight in all.
                var star = CreateStar(i);
                WorldService.AddActor(star);
            }
        }

        private Particle CreateStar(int index)
        {
            var particle = new Particle(new TileIndex(10, 8));
            // Even indices spin clockwise, odd ones counterclockwise.
            particle.Sprite.AutoRotateDirection = index % 2 == 0 ? RotationDirections.Clockwise : RotationDirections.Counterclockwise;
            particle.Sprite.AutoRotateFrameDelay = 2;
            particle.WarpToScreenPosition(Body.XScreenPixels, Body.YScreenPixels);
            // Stars last 60 frames regardless of their animation length.
            particle.SetLife(60);
            particle.Sprite.DrawColor = StarColor;
            particle.Body.SuspendCollisionDetection = true;
            particle.Body.HasZeroMass = true;
            particle.Body.SetVelocityVector(starXVelocities[index], starYVelocities[index]);

            return particle;
        }

        public override void UpdateGraphics()
        {
            if (Sprite == null)
            {
                Sprite = AnimationTable[CreaturePoses.Idle];
            }

            if (Facing == Directions.Down)
            {
                Sprite = AnimationTable[CreaturePoses.Falling];
            }

            Sprite = AnimationTable[Pose];

            // Sprites face right; only a Left facing flips them, so Up and Down draw unflipped.
            Sprite.SpriteEffect = Facing != Directions.Left ? SpriteEffects.None : SpriteEffects.FlipHorizontally ;
            
            if ((_flashTimer = _flashTimer - 1) < 0)
            {
                _flashTimer = 0;
            }
            // Blinks in blocks of four: remaining values 7 to 4 hide the sprite, 3 to 0 show it,
            // and at zero it stays visible.
            Sprite.Invisible = _flashTimer % 8 > 3;

            base.UpdateGraphics();

            // While stuck inside a clipping actor the sprite is held at the last free position,
            // offset by TileOffset.
            if (DynamicBody.IsUsingOrientationCollisionMode)
            {
                Sprite.DrawPosition = new Point(_lastNonIntersectingPosition.X - TileOffset.X, _lastNonIntersectingPosition.Y - TileOffset.Y);
            }
        }

        public override string ToString()
        {
            return base.ToString() + ", " + Pose;
        }

        /// <summary>
        /// Feet up or down allow control on the horizontal axis, feet left or right on the vertical
        /// axis, no feet direction allows both; any other value throws.
        /// </summary>
        private static bool HasControlInAxis(Directions feetDirection, MovementAxis axis)
        {
            switch (feetDirection)
            {
                case Directions.None:
                    return true;

                case Directions.Up:
                case Directions.Down:
                    return axis == MovementAxis.Horizontal;

                case Directions.Left:
                case Directions.Right:
                    return axis == MovementAxis.Vertical;
            };

            throw new InvalidOperationException();
        }
    }




}
