/*
 * Moves a body on a grid: each step shifts it one cell of KinematicObstructionGridSize pixels and
 * sets a pixel target per axis, and per-frame velocity carries the body there until
 * SnapToTargetPosition places it exactly. TryMove asks CollisionProvider for a blocking body and a
 * list of bodies that can be pushed, then moves each of them one cell through
 * MoveToAdjacentGridPosition and SetNewGridPosition, which refresh the obstruction rectangles and
 * raise GridPositionChanged. Gravity runs from Update only once the vertical target is reached: it
 * tracks the supporting body and carries falling speed between cells in an accumulator.
 * CollidesWithMeKinematic judges overlap from both the current and the previous obstruction
 * rectangles.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Physics
{
    public class KinematicBody : Body, IOffsetProvider
    {
        public readonly Clipper Clipper;

        #region Events

        public event BumpEventHandler Bumped;
        public event GridPositionChangedEventHandler GridPositionChanged;
        public event EventHandler SurfaceStatusChanged;
        public event EventHandler Landed;
        
        #region Event Firing

        public void OnSurfaceStatusChanged()
        {
            if (SurfaceStatusChanged != null) SurfaceStatusChanged(this, null);
        }

        /// <summary>
        /// Handlers receive the other body as their movingBody argument, not the body that owns the
        /// event.
        /// </summary>
        public void OnBump(Body collidingBody, Directions direction)
        {
            if (Bumped != null) Bumped(collidingBody, direction);
        }

        #endregion
        #endregion

        #region Collision Properties

        /// <summary>
        /// Holds the resistance to pushing on each side. The constructor fills every direction with
        /// WallPushForce for stationary bodies and with DefaultPushForce otherwise.
        /// </summary>
        public ForceCompass ForceCompass { get; private set; }

        /// <summary>
        /// Stationary bodies and bodies without gravity always count as supported. Any other body
        /// needs a supporting body that has not expired and that it still stands on.
        /// </summary>
        public override bool IsSupported
        {
            get
            {
                if (Stationary || !AffectedByGravity) return true;
                if (SupportingBody == null || SupportingBody.IsExpired || !IsStandingOn(SupportingBody)) return false;
                return true;
            }
        }

        /// <summary>
        /// This is the block of cells the body occupies, centred on the grid position plus
        /// KinematicOffsetWithinTile. For example, grid (5,3) with a 2x2 size and zero offset gives
        /// Rectangle(4,2,2,2).
        /// </summary>
        public Rectangle KinematicObstructionRect { get; private set; } // In tile space
        /// <summary>
        /// Keeps the rectangle from before the last grid step until a snap or warp resets it to the
        /// current one. CollidesWithMeKinematic uses it to treat a body still travelling out of its
        /// old cells as present there.
        /// </summary>
        public Rectangle KinematicObstructionRectPrev { get; private set; } // In tile space
        public Point GridPosition { get { return new Point(_xGridPosition, _yGridPosition); } }
        /// <summary>
        /// Rectangle.Contains excludes the right and bottom edges, so (6,3) is outside
        /// Rectangle(4,2,2,2).
        /// </summary>
        public bool KinematicObstructionIncludesPoint(int gridX, int gridY)
        {
            if (KinematicObstructionRect.Contains(gridX, gridY))
                return true;
            
            return false;
        }

        private void CacheKinematicObstructionRect()
        {
            KinematicObstructionRect = new Rectangle(_xGridPosition + KinematicOffsetWithinTile.X - GridWidth / 2,
                _yGridPosition + KinematicOffsetWithinTile.Y - GridHeight / 2, GridWidth, GridHeight);
        }

        /// <summary>
        /// The x and y values are a cell offset added to the grid position before centring; width
        /// and height are counts of cells.
        /// </summary>
        public void SetKinematicObstructionRect(int x, int y, int width, int height)
        {
            KinematicOffsetWithinTile = new Point(x, y);
            GridWidth = width;
            GridHeight = height;
            // CacheKinematicObstructionRect() should take place after this,
            // to reflect changes in properties (e.g. KinematicOffsetWithinTile).
        }
        #endregion

        /// <summary>
        /// When either body has this set, CollidesWithMeKinematic stops after the direct-overlap
        /// test and skips both leapfrog checks.
        /// </summary>
        public bool RoundedEdges = false;
        public bool CarriesOtherKinematicsOnMove = true;
        /// <summary>
        /// ZoomerCanClingTo compares this exactly against SurfaceFrictionIce, so only that exact
        /// value blocks clinging.
        /// </summary>
        public float SurfaceFriction = Constants.SurfaceFrictionGeneric;
        /// <summary>
        /// This offset is subtracted from grid position times cell size to get the pixel target, so
        /// the drawn origin can differ from the cell corner.
        /// </summary>
        public Point ActorOffsetFromKinematicOrigin = new Point(0, 0);

        #region Backing Fields

        /// <summary>
        /// Acceleration is added to velocity after each MoveWithVelocity step on its axis, and is
        /// cleared when the body snaps to its target.
        /// </summary>
        private int _accelerationX = 0;
        private int _accelerationY = 0;
        private int _xGridPosition;
        private int _yGridPosition;
        /// <summary>
        /// The pixel coordinate the body is travelling toward. It always equals grid position times
        /// cell size minus ActorOffsetFromKinematicOrigin.
        /// </summary>
        private int _xTargetPixels;
        private int _yTargetPixels;
        /// <summary>
        /// Signed carry-over of vertical speed between cells. While the body is unsupported,
        /// MoveWithVelocity copies VelocityY into it; ApplyGravity then starts a fall with it when
        /// it is zero or positive, or a rise when it is negative.
        /// </summary>
        private int _gravityAccumulator = 0;
        /// <summary>
        /// Set by a downward step with positive acceleration. ApplyGravity clears it and raises
        /// Landed when it next finds support.
        /// </summary>
        private bool _inFreeFall = false;
        private Point _lastGravityCheckedPosition = new Point();

        /// <summary>
        /// Only the SupportingBody setter writes this, so that the Landed subscription follows it.
        /// </summary>
        private KinematicBody _supportingBody;

        #endregion

        #region Pixel Properties

        /// <summary>
        /// Size of the obstruction in grid cells; 2x2 unless SetKinematicObstructionRect changes
        /// it.
        /// </summary>
        private int GridWidth = 2;
        private int GridHeight = 2;
        private Point KinematicOffsetWithinTile = new Point(0, 0);

        #endregion

        /// <summary>
        /// Reused by every TryMove call: it is cleared first, then filled by GetBlockingKinematic
        /// with the bodies to move in order.
        /// </summary>
        private readonly List<KinematicBody> _pushableBodies = new List<KinematicBody>();

        /// <summary>
        /// Both targets start as reached, so the body stays still and gravity may run until the
        /// first grid step is set.
        /// </summary>
        public KinematicBody(bool stationary, bool alwaysIgnoreCollisions, ClippingModes clippingMode)
        {
            Clipper = new Clipper(clippingMode);
            ForceCompass = new ForceCompass();

            Stationary = stationary;
            if (stationary)
                ForceCompass.SetAllForces(Constants.WallPushForce);
            else
                ForceCompass.SetAllForces(Constants.DefaultPushForce);

            AlwaysIgnoreCollisions = alwaysIgnoreCollisions;
            ReachedTargetX = true;
            ReachedTargetY = true;
        }

        /// <summary>
        /// Goes false when SetNewGridPosition starts a step on this axis, and true again at the
        /// snap or on a warp.
        /// </summary>
        public bool ReachedTargetX { get; private set; }
        public bool ReachedTargetY { get; private set; }
        public bool ReachedTarget { get { return ReachedTargetX && ReachedTargetY; } }

        /// <summary>
        /// Check if a Zoomer can cling to our surface.
        /// </summary>
        public bool ZoomerCanClingTo(Body zoomer)
        {
            if (SurfaceFriction == Constants.SurfaceFrictionIce) return false;
            return true;
        }

        /// <summary>
        /// Stationary bodies can never be pushed, and an unsupported body can always be pushed
        /// down. Otherwise the force must reach the resistance on d.Opposite(): resistance 10
        /// blocks force 9 but not force 10.
        /// </summary>
        public bool CannotBePushedBy(Directions d, int force)
        {
            if (Stationary) return true;
            if (d == Directions.Down && !IsSupported) return false;
            return ForceCompass[d.Opposite()] > force;
        }


        /// <summary>
        /// Builds a strip one cell thick just past the moving body's rectangle on the move side,
        /// spanning its cross-axis extent. That span grows by one cell while the mover has not
        /// reached its cross-axis target. It then tests the strip against this body's current
        /// rectangle, its previous rectangle and its one-cell-shifted rectangle.
        /// </summary>
        public bool CollidesWithMeKinematic(KinematicBody movingBody, Directions moveDirection, int attemptedVelocity)
        {
            Rectangle otherKinematicRect = movingBody.KinematicObstructionRect;

            int xStart = 0;
            int yStart = 0;
            int xDimension = 0;
            int yDimension = 0;

            #region Determine full Rectangle of movement intent

            if (moveDirection == Directions.Up || moveDirection == Directions.Down)
            {
                if (movingBody.ReachedTargetX)
                {
                    xStart = otherKinematicRect.X;
                    xDimension = otherKinematicRect.Width;
                }
                else
                {
                    // A body moving right came from the previous rectangle one cell to the left,
                    // so the strip starts there. For example, previous X 4, current X 5 and width
                    // 2 give columns 4 to 6 after the width+1 below; a body moving left starts at
                    // its current, smaller X.
                    if (movingBody.VelocityX > 0)
                    {
                        Rectangle prevRect = movingBody.KinematicObstructionRectPrev;
                        xStart = prevRect.X;
                    }
                    else
                    {
                        xStart = otherKinematicRect.X;
                    }

                    xDimension = otherKinematicRect.Width + 1;
                }


                // The strip is one cell thick along the direction of travel.
                yDimension = 1;
            }
            else // Moving horizontally
            {
                if (movingBody.ReachedTargetY)
                {
                    yStart = otherKinematicRect.Y;
                    yDimension = otherKinematicRect.Height;
                }
                else
                {
                    if (movingBody.VelocityY > 0)
                    {
                        Rectangle prevRect = movingBody.KinematicObstructionRectPrev;
                        yStart = prevRect.Y;
                    }
                    else
                    {
                        yStart = otherKinematicRect.Y;
                    }

                    yDimension = otherKinematicRect.Height + 1;
                }

                xDimension = 1;
            }

            // Based on the direction we're moving, shift the rectangle
            // one pixel away.
            switch (moveDirection)
            {
                // Bottom is Y+Height, the first row below; for Y=2 and Height=2 the strip sits on
                // row 4. Up uses Y-1, the row above.
                case Directions.Down:
                    yStart = otherKinematicRect.Bottom;
                    break;
                case Directions.Up:
                    yStart = otherKinematicRect.Y - 1;
                    break;
                case Directions.Left:
                    xStart = otherKinematicRect.X - 1;
                    break;
                case Directions.Right:
                    xStart = otherKinematicRect.Right;
                    break;
            }

            Rectangle potentialMovementRectangle = new Rectangle(xStart, yStart, xDimension, yDimension);


            #endregion

            // 1. See if we'll collide into no matter what.
            if (potentialMovementRectangle.Intersects(KinematicObstructionRect))
                return true;

            // If either movable body has rounded edges integrity is assumed.
            if (movingBody.RoundedEdges || RoundedEdges) return false;

            // 2. See what'll happen if the two kinematics leapfrog one another already in motion.
            //    To clarify, they'll attempt cross-pattern swap zone A for B and B for A.
            
            //    ***EXAMPLE***
            //    A B    ->     B A
            //    B A    ->     A B
            if (potentialMovementRectangle.Intersects(KinematicObstructionRectPrev))
            {
                // The strip reaches where this body was a step ago, so it blocks only if the mover
                // is faster in that direction. Going Down at 512 against this body's VelocityY of
                // 384 collides. Up and Left negate the mover's speed to compare against negative
                // velocities.
                switch (moveDirection)
                {
                    case Directions.Down:
                        return attemptedVelocity > VelocityY;
                    case Directions.Up:
                        return -attemptedVelocity < VelocityY;
                    case Directions.Left:
                        return -attemptedVelocity < VelocityX;
                    case Directions.Right:
                        return attemptedVelocity > VelocityX;
                }
            }

            // 3. If we're leapfrogging our moving object.
            if (_velocityX != 0)
            {
                // This body's rectangle is moved one cell opposite to its motion, covering the
                // cell it is leaving. The sign comes from VelocityX, while the guard checks
                // _velocityX.
                Directions shiftWhere = VelocityX <= 0 ? Directions.Right : Directions.Left;
                Rectangle objectIntentRect = KinematicObstructionRect.Offset(shiftWhere, 1);
                if (potentialMovementRectangle.Intersects(objectIntentRect))
                    return true;
            }
            if (_velocityY != 0)
            {
                Directions shiftWhere = VelocityY <= 0 ? Directions.Down : Directions.Up;
                Rectangle objectIntentRect = KinematicObstructionRect.Offset(shiftWhere, 1);
                if (potentialMovementRectangle.Intersects(objectIntentRect))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// All the work happens in CollisionProvider; this body only passes itself as the carrier.
        /// </summary>
        public void PushBodiesRestingOnMe(RotationDirections rotation, int velocity, int acceleration,
                                                               bool ignoreKinematics)
        {
            CollisionProvider.PushAndRotateBodiesOnMe(this, rotation, velocity, acceleration, ignoreKinematics);
        }


        /// <summary>
        /// Asks for a blocking body directly below, with zero force and velocity and no push list.
        /// The result is accepted only if it is stationary, ignores gravity, is supported, or
        /// itself has support further down. The recursion walks down a stack, and each level resets
        /// the recursion watchdog.
        /// </summary>
        public KinematicBody GetSupportingBody()
        {
            CollisionService.ResetRecursionWatchdog();
            KinematicBody standingOn = CollisionProvider.GetBlockingKinematic(this, Directions.Down, 0, 0, null);
            if (standingOn == null) return null;
            if (standingOn.Stationary) return standingOn;
            if (!standingOn.AffectedByGravity) return standingOn;
            if (standingOn.IsSupported) return standingOn;
            if (standingOn.GetSupportingBody() != null) return standingOn;
            return null;
        }

        /// <summary>
        /// Fails at once if the body is stationary or if the force is below its own resistance in
        /// d. When the path is clear, it moves every body GetBlockingKinematic listed and reports
        /// success only if that list was not empty. When blocked, it bumps both bodies in mirrored
        /// directions.
        /// </summary>
        public bool TryMove(Directions d, int velocity, int acceleration, int force)
        {
            if (Stationary) return false;
            if (force < ForceCompass[d]) return false;

            _pushableBodies.Clear();
            CollisionService.ResetRecursionWatchdog();
            KinematicBody blockingBody = CollisionProvider.GetBlockingKinematic(this, d, force - 1, velocity, _pushableBodies);

            if (blockingBody == null || blockingBody.IsExpired)
            {
                // Push the bodies, back to front, so we don't get pile-up collisions
                for (int i = 0; i < _pushableBodies.Count; i++)
                {
                    KinematicBody pushableBody = _pushableBodies[i];
                    // Each body is given the next list entry as the pusher argument; the last body
                    // gets null.
                    KinematicBody forwardBody = i >= (_pushableBodies.Count - 1)
                                                ? null
                                                : _pushableBodies[i + 1];

                    // A force equal to the resistance counts as pushing: force 10 against
                    // DefaultPushForce 10 gives true, and that moves the body a full cell even
                    // when its target is already ahead.
                    bool isBeingPushed = force >= pushableBody.ForceCompass[d.Opposite()];

                    pushableBody.MoveToAdjacentGridPosition(forwardBody, d, velocity, acceleration, isBeingPushed);
                }
                return _pushableBodies.Count > 0;
            }
            else
            {
                blockingBody.OnBump(this, d);
                OnBump(blockingBody, d.Opposite());
                // Only a body with gravity that is blocked on the vertical axis calls
                // SetMaximumVelocity with zero on the side opposite GravityDirection.
                if (AffectedByGravity && d.GetAxis() == MovementAxis.Vertical)
                    SetMaximumVelocity(GravityDirection.Opposite(), 0);
                return false;
            }
        }

        /// <summary>
        /// The force used is the body's own resistance in d, so the force check always passes;
        /// acceleration is zero.
        /// </summary>
        public bool TryMove(Directions d, int velocity)
        {
            return TryMove(d, velocity, 0, ForceCompass[d]);
        }

        /// <summary>
        /// If the body is still travelling toward a target in this same direction and already
        /// moving that way, only the speed is raised (Min for negative, Max for positive) and the
        /// grid position is left as it is. Otherwise it chooses the next cell, or keeps the current
        /// cell if the target already lies past the body in that direction and it was not pushed,
        /// and hands off to SetNewGridPosition.
        /// </summary>
        public void MoveToAdjacentGridPosition(KinematicBody pusher, Directions direction, int speed,
                                               int acceleration, bool wasPushed)
        {
            if (direction == Directions.None)
                throw new ArgumentException("Direction cannot be none.");

            #region Check for & Handle Direction Change

            MovementAxis axis = direction.GetAxis();

            // The -1 is always overwritten, because the four direction cases cover every value
            // that is not None, and None throws above.
            int newCoordinate = (-1);
            int velocity = 0;

            const int secondGridBlockIfNeeded = 1;

            #region Larger explanation of code

            // Didn't complete the block prior to currently passed direction
            // If direction == Up && ytarget < yscreen
            //      newCoordinate = Min(one block up, this.yscreen)
            // Complete the prior block to current direction
            // else if direction == Down && ytarget > yscreen	// We need to complete the prior block first
            //      newCoordinate = Max(one block down, this.yscreen)
            //
            #endregion

            if (axis == MovementAxis.Vertical)
            {
                if (direction == Directions.Up && _yTargetPixels < YScreenPixels)
                {
                    if (_velocityY < 0) // We're already moving up so set the direction to exactly screen.
                    {
                        _velocityY = Math.Min(-speed, VelocityY);
                        return; // no need for moving
                    }
                }
                else if (direction == Directions.Down && _yTargetPixels > YScreenPixels)
                {
                    // we're already on the screen, and we've been requested to move further in this direction.
                    if (_velocityY > 0)
                    {
                        _velocityY = Math.Max(speed, VelocityY);
                        return; // Already on screen so no need for moving
                    }
                }
            }
            else if (axis == MovementAxis.Horizontal)
            {
                if (direction == Directions.Left && _xTargetPixels < XScreenPixels)
                {
                    if (_velocityX < 0) // We're already moving left so set the direction to exactly screen.
                    {
                        _velocityX = Math.Min(-speed, _velocityX);
                        return; // no need for moving
                    }
                }
                else if (direction == Directions.Right && _xTargetPixels > XScreenPixels)
                {
                    // we're already on the screen, and we've been requested to move further in this direction.
                    if (_velocityX > 0)
                    {
                        _velocityX = Math.Max(speed, _velocityX);
                        return; // Already on screen so no need for moving
                    }
                }
            }

            switch (direction)
            {
                case Directions.Left:
                    velocity = -speed;
                    // Example: grid x 5, target 40, screen 42, moving Left and not pushed: the
                    // target lies to the left, so the body stays on cell 5 and only heads back to
                    // 40.
                    if (_xTargetPixels >= XScreenPixels || wasPushed)
                        newCoordinate = _xGridPosition - secondGridBlockIfNeeded;
                    else
                        newCoordinate = _xGridPosition;
                    break;
                case Directions.Right:
                    velocity = speed;
                    if (_xTargetPixels <= XScreenPixels || wasPushed)
                        newCoordinate = _xGridPosition + secondGridBlockIfNeeded;
                    else
                        newCoordinate = _xGridPosition;
                    break;
                case Directions.Up:
                    velocity = -speed;
                    if (_yTargetPixels >= YScreenPixels || wasPushed)
                        newCoordinate = _yGridPosition - secondGridBlockIfNeeded;
                    else
                        newCoordinate = _yGridPosition;
                    break;
                case Directions.Down:
                    // Marks a fall, so that ApplyGravity raises Landed when support is found.
                    if (acceleration > 0)
                        _inFreeFall = true;

                    velocity = speed;
                    if (_yTargetPixels <= YScreenPixels || wasPushed)
                        newCoordinate = _yGridPosition + secondGridBlockIfNeeded;
                    else
                        newCoordinate = _yGridPosition;
                    break;
            }


            SetNewGridPosition(axis, newCoordinate, velocity, acceleration, wasPushed);
            #endregion
        }

        /// <summary>
        /// A zero velocity is replaced by the acceleration, and throws only if both are zero. On
        /// the vertical axis the call stops after storing the acceleration when the row is
        /// unchanged; the horizontal axis always moves and raises the event.
        /// </summary>
        public void SetNewGridPosition(MovementAxis axis, int newCoordinate, int velocity,
                                       int acceleration, bool wasPushed)
        {
            if (velocity == 0)
            {
                velocity += acceleration;
                if (velocity == 0)
                    throw new ArgumentException("Cannot move with velocity and acceleration of 0.");
            }

            Directions moveDirection = Directions.None;
            KinematicObstructionRectPrev = KinematicObstructionRect;

            if (axis == MovementAxis.Horizontal)
            {
                _accelerationX = acceleration;
                VelocityX = velocity;
                _xGridPosition = newCoordinate;
                // Example: grid 5, cell size 8 and actor offset 3 give a pixel target of 37.
                _xTargetPixels = _xGridPosition * Constants.KinematicObstructionGridSize - ActorOffsetFromKinematicOrigin.X;
                // Velocity cannot be zero here, so zero maps to Right only in theory; positive
                // means Right or Down.
                moveDirection = velocity >= 0 ? Directions.Right : Directions.Left;
                ReachedTargetX = false;
            }
            else
            {
                _accelerationY = acceleration;
                if (newCoordinate == _yGridPosition)
                    return;

                VelocityY = velocity;
                _yGridPosition = newCoordinate;
                _yTargetPixels = _yGridPosition * Constants.KinematicObstructionGridSize - ActorOffsetFromKinematicOrigin.Y;
                moveDirection = velocity >= 0 ? Directions.Down : Directions.Up;
                ReachedTargetY = false;
            }

            CacheKinematicObstructionRect();

            if (GridPositionChanged != null)
                GridPositionChanged(this, moveDirection, Math.Abs(velocity), acceleration, wasPushed);
        }

        /// <summary>
        /// Integer division turns pixels into a cell (x 45 gives cell 5, with target 40 minus
        /// offset); negative pixels truncate toward zero. Setting the previous rectangle equal to
        /// the current one clears stale leapfrog data, and both axes start at their targets.
        /// </summary>
        public override void WarpTo(int x, int y)
        {
            base.WarpTo(x, y);

            Halt(MovementAxis.Horizontal);
            Halt(MovementAxis.Vertical);

            _xGridPosition = x / Constants.KinematicObstructionGridSize;
            _yGridPosition = y / Constants.KinematicObstructionGridSize;

            _xTargetPixels = _xGridPosition * Constants.KinematicObstructionGridSize - ActorOffsetFromKinematicOrigin.X;
            _yTargetPixels = _yGridPosition * Constants.KinematicObstructionGridSize - ActorOffsetFromKinematicOrigin.Y;

            CacheKinematicObstructionRect();
            KinematicObstructionRectPrev = KinematicObstructionRect;

            ReachedTargetX = true;
            ReachedTargetY = true;
        }

        public override void Update()
        {
            if (AffectedByGravity)
                ApplyGravity();
        }

        #region Gravity

        public bool LandedThisFrame { get; private set; }

        /// <summary>
        /// The body this body is standing on.
        /// </summary>
        public KinematicBody SupportingBody
        {
            get { return _supportingBody; }
            // Moves the Landed subscription from the old body to the new one, and never subscribes
            // to a stationary body. This chains a stack: when the body below lands, this body
            // bumps it and raises its own Landed.
            private set
            {
                if (_supportingBody != null)
                    _supportingBody.Landed -= _supportingBody_Landed;

                _supportingBody = value;
                if (_supportingBody != null && !_supportingBody.Stationary)
                    _supportingBody.Landed += _supportingBody_Landed;
            }
        }

        private void _supportingBody_Landed(object sender, EventArgs e)
        {
	        if (SupportingBody != null) SupportingBody.OnBump(this, Directions.Down);
            if (Landed != null) Landed(this, null);
        }

        /// <summary>
        /// Only drops a support that has expired or is no longer underneath; it never looks for a
        /// new one.
        /// </summary>
        public void ValidateSupportingBody()
        {
            if (SupportingBody != null)
            {
                if (SupportingBody.IsExpired || !IsStandingOn(SupportingBody))
                    SupportingBody = null;
            }
        }

        /// <summary>
        /// Runs only between steps, when the vertical target is reached. Found support ends the
        /// fall, raises Landed once, and zeroes vertical speed and the accumulator. Without support
        /// the accumulator drives one grid step: zero or positive falls, negative rises, and
        /// gravity acceleration is always positive, so a rise slows and a fall speeds up. A failed
        /// step clears the accumulator.
        /// </summary>
        protected override void ApplyGravity()
        {
            bool applyExtraVelocity = false;

            if (ReachedTargetY)
            {
                // If the current support still holds and can block this body, no new search is
                // needed this frame.
                if (SupportingBody != null && IsStandingOn(SupportingBody) && CollisionService.CanBlock(this, SupportingBody))
                    return;

                KinematicBody newSupportingBody = GetSupportingBody();
                bool supported = (newSupportingBody != null);
                bool canPushItself = false;

                if (supported)
                {
                    if (_inFreeFall)
                    {
                        _inFreeFall = false;
                        if (Landed != null) Landed(this, null);
                    }
                    SupportingBody = newSupportingBody;
                    VelocityY = 0;
                    _gravityAccumulator = 0;
                    _lastGravityCheckedPosition = GridPosition;
                }
                else
                {
                    SupportingBody = null;
                    // A small upward carry is raised to a firmer rise: -100 becomes -320, while
                    // -300 and 0 stay as they are.
                    if (_gravityAccumulator < 0 && _gravityAccumulator > -256)
                        _gravityAccumulator = -320;

                    // On the first frame of a fall the accumulator is 0, so SetNewGridPosition
                    // uses the gravity acceleration as the starting velocity.
                    if (_gravityAccumulator >= 0)
                        canPushItself = TryMove(Directions.Down, _gravityAccumulator, Constants.GravitySubPixelsPerFrameSquared, ForceCompass[Directions.Down]);
                    else
                        canPushItself = TryMove(Directions.Up, -_gravityAccumulator, Constants.GravitySubPixelsPerFrameSquared, ForceCompass[Directions.Up]);

                    if (!canPushItself)
                        _gravityAccumulator = 0;

                    applyExtraVelocity = true;
                    _accelerationY = Constants.GravitySubPixelsPerFrameSquared; // Gravity acceleration
                }
            }
            // Keeps the downward velocity at least as large as the carried speed after the grid
            // step resets it.
            if (applyExtraVelocity)
                VelocityY = Math.Max(VelocityY, _gravityAccumulator);
        }

        #endregion

        /// <summary>
        /// Stationary bodies never move; they only build their dynamic rectangle once, the first
        /// time its width is zero. Other bodies take the base step, then add acceleration for the
        /// next frame, and snap once the screen position reaches or passes the target in the
        /// direction of their velocity. Example: moving down with target 48 and screen 48, it
        /// snaps.
        /// </summary>
        public override void MoveWithVelocity(MovementAxis axis)
        {
            if (Stationary)
            {
                if (DynamicObstructionRect.Width == 0)
                {
                    CacheDynamicObstructionRect();
                    MovementSinceLastFrame = Vector2.Zero;
                }
                return;
            }

            base.MoveWithVelocity(axis);

            if (axis == MovementAxis.Horizontal)
            {
                _velocityX += _accelerationX;

                if (_velocityX < 0 && XScreenPixels <= _xTargetPixels)
                    SnapToTargetPosition(axis);
                else if (_velocityX > 0 && XScreenPixels >= _xTargetPixels)
                    SnapToTargetPosition(axis);
            }
            else
            {
                _velocityY += _accelerationY;

                // Records falling speed so that the next ApplyGravity continues the fall at this
                // rate into the next cell.
                if (IsSupported) _gravityAccumulator = 0;
                else             _gravityAccumulator = VelocityY;

                if (_velocityY < 0 && YScreenPixels <= _yTargetPixels)
                    SnapToTargetPosition(axis);
                else if (_velocityY > 0 && YScreenPixels >= _yTargetPixels)
                    SnapToTargetPosition(axis);
            }
        }
        
        /// <summary>
        /// Puts the body exactly on its target: sub-pixels are pixels times 256. It zeroes speed
        /// and acceleration on that axis and sets the previous rectangle to the current one, which
        /// ends any leapfrog window.
        /// </summary>
        private void SnapToTargetPosition(MovementAxis axis)
        {
            if (axis == MovementAxis.Horizontal)
            {
                _velocityX = 0;
                _accelerationX = 0;
                XSubPixelLocal = (_xTargetPixels * 256);
                ReachedTargetX = true;
            }
            else
            {
                _velocityY = 0;
                _accelerationY = 0;
                YSubPixelLocal = (_yTargetPixels * 256);
                ReachedTargetY = true;
            }
            CacheDynamicObstructionRect();
            CacheKinematicObstructionRect();
            KinematicObstructionRectPrev = KinematicObstructionRect;
        }
    }
}
