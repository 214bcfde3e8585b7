/*
 * Models a rectangular physics body whose position is held in subpixels (256 per screen pixel)
 * relative to an offset provider, together with the Clipper flags that decide which body kinds a
 * wall blocks. A frame is expected to run StorePositionAtStartOfFrame first, then MoveWithVelocity
 * once per axis, since movement, halt and moved checks all compare against that snapshot. Each
 * move consumes the pending nudge for that axis and recomputes the pixel rectangle and its cached
 * edges, which the static overlap, orientation and support helpers then read. Velocity changes go
 * through clamping setters, and Destroy, OnClip and CheckWithinRoomBounds report to listeners
 * through events.
 */
using System;
using Microsoft.Xna.Framework;
namespace TelraNix.Bastille.Physics
{
	/// <summary>
	/// Body is itself an IOffsetProvider, so its local subpixel position can serve as the origin
	/// for another body's OffsetProvider.
	/// </summary>
	public abstract class Body : IOffsetProvider
	{
		public bool CannotBeSupported;
		public bool AffectedByGravity;
		public string Name;
		public bool HasZeroMass;
		/// <summary>
		/// Added to the local position whenever screen pixels, fractions or the rectangle are
		/// computed; the default adds zero, so local and absolute positions match.
		/// </summary>
		public IOffsetProvider OffsetProvider = Body.DefaultOffsetProvider.Instance;
		/// <summary>
		/// Only used as the starting value of _warpTargetPosition.
		/// </summary>
		private static readonly Point EmptyPoint = new Point(-1000, -1000);
		public event EventHandler Destroyed;
		public event ClipEventHandler Clipped;
		public event RoomBoundsEventHandler LeavingRoom;
		public ICollisionConsumer HostActor { get; set; }
		public object Tag { get; set; }
		public bool AlwaysIgnoreCollisions { get; protected set; }
		public bool SuspendCollisionDetection { get; set; }
		/// <summary>
		/// False if either the permanent flag or the temporary suspension is set.
		/// </summary>
		public bool CanCollide
		{
			get
			{
				return !this.AlwaysIgnoreCollisions && !this.SuspendCollisionDetection;
			}
		}
		/// <summary>
		/// Forwards straight to HostActor, so HostActor must be assigned before any collision is
		/// reported.
		/// </summary>
		public void OnIntersection(Body collidedBody)
		{
			this.HostActor.HandleCollision(collidedBody);
		}
		public CollisionService CollisionProvider { get; set; }
		public bool Stationary { get; protected set; }
		/// <summary>
		/// IsExpired is set before handlers run, so a handler already sees the body as expired; the
		/// event args passed are null.
		/// </summary>
		public void Destroy()
		{
			this.IsExpired = true;
			if (this.Destroyed != null)
			{
				this.Destroyed(this, null);
			}
		}
		public bool IsExpired { get; private set; }
		public void OnClip(KinematicBody wall, Directions clipDirection)
		{
			if (this.Clipped != null)
			{
				this.Clipped(this, wall, clipDirection);
			}
		}
		/// <summary>
		/// Converts whole pixels to subpixels (WarpTo(10, 4) gives 2560 and 1024) and recaches the
		/// rectangle at once, so collision checks see the new spot without waiting for a move.
		/// </summary>
		public virtual void WarpTo(int x, int y)
		{
			this.XSubPixelLocal = x * 256;
			this.YSubPixelLocal = y * 256;
			this.CacheDynamicObstructionRect();
		}
		/// <summary>
		/// Copies of the rectangle edges, refreshed only by CacheDynamicObstructionRect;
		/// CollidesWithDynamic reads these, so they are stale until the next recache.
		/// </summary>
		public int CachedDynamicLeft { get; private set; }
		public int CachedDynamicRight { get; private set; }
		public int CachedDynamicTop { get; private set; }
		public int CachedDynamicBottom { get; private set; }
		/// <summary>
		/// Screen pixels are the absolute subpixel sum divided by 256, and the rectangle is centred
		/// on them. Example: local X 2560 with zero offset gives X 10; half width 2048 gives 8, so
		/// Left is 2, width 16 and Right 18.
		/// </summary>
		public void CacheDynamicObstructionRect()
		{
			this.XScreenPixels = (this.XSubPixelLocal + this.OffsetProvider.XSubPixelLocal) / 256;
            this.YScreenPixels = (this.YSubPixelLocal + this.OffsetProvider.YSubPixelLocal) / 256;
			this.DynamicObstructionRect = new Rectangle(this.XScreenPixels - this.HalfWidthSubpixel / 256, this.YScreenPixels - this.HalfHeightSubpixel / 256, this.WidthSubpixel / 256, this.HeightSubpixel / 256);
			this.CachedDynamicLeft = this.DynamicObstructionRect.Left;
			this.CachedDynamicRight = this.DynamicObstructionRect.Right;
			this.CachedDynamicTop = this.DynamicObstructionRect.Top;
			this.CachedDynamicBottom = this.DynamicObstructionRect.Bottom;
		}
		/// <summary>
		/// Pending per-axis nudges in subpixels, added and cleared by the next MoveWithVelocity on
		/// that axis.
		/// </summary>
		private int _xSubPixelsToNudgeThisFrame;
		private int _ySubPixelsToNudgeThisFrame;
		/// <summary>
		/// A negative amount is turned into a positive one in the Opposite direction. Right and
		/// Down only raise the pending value to at least subPixels, Left and Up only lower it to at
		/// most -subPixels: Right 100 then Right 40 leaves 100, and a later Left 50 makes it -50.
		/// Any other direction throws.
		/// </summary>
		public void Nudge(Directions d, int subPixels)
		{
			if (subPixels < 0)
			{
				d = d.Opposite();
				subPixels = -subPixels;
			}
			switch (d)
			{
			case Directions.Right:
				if (this._xSubPixelsToNudgeThisFrame < subPixels)
				{
					this._xSubPixelsToNudgeThisFrame = subPixels;
				}
				break;
			case Directions.Down:
				if (this._ySubPixelsToNudgeThisFrame < subPixels)
				{
					this._ySubPixelsToNudgeThisFrame = subPixels;
				}
				break;
			case Directions.Left:
				if (this._xSubPixelsToNudgeThisFrame > -subPixels)
				{
					this._xSubPixelsToNudgeThisFrame = -subPixels;
				}
				break;
			case Directions.Up:
				if (this._ySubPixelsToNudgeThisFrame > -subPixels)
				{
					this._ySubPixelsToNudgeThisFrame = -subPixels;
				}
				break;
			default:
				throw new InvalidOperationException();
			}
			this.WasNudgedThisFrame = true;
		}
		public bool WasNudgedThisFrame { get; private set; }
		/// <summary>
		/// Does not recache the rectangle; it only changes after the next WarpTo or
		/// MoveWithVelocity.
		/// </summary>
		public void SetDimensions(int halfWidthInPixels, int halfHeightInPixels)
		{
			this.HalfWidthSubpixel = halfWidthInPixels * 256;
			this.HalfHeightSubpixel = halfHeightInPixels * 256;
		}
		public int WidthSubpixel
		{
			get
			{
				return this.HalfWidthSubpixel * 2;
			}
		}
		public int HeightSubpixel
		{
			get
			{
				return this.HalfHeightSubpixel * 2;
			}
		}
		public int XSubPixelLocal { get; protected set; }
		public int YSubPixelLocal { get; protected set; }
		/// <summary>
		/// The remainder of the absolute subpixel position within its pixel; with C# % a negative
		/// sum gives a negative result.
		/// </summary>
		public int XFractional
		{
			get
			{
				return (this.XSubPixelLocal + this.OffsetProvider.XSubPixelLocal) % 256;
			}
		}
		public int YFractional
		{
			get
			{
				return (this.YSubPixelLocal + this.OffsetProvider.YSubPixelLocal) % 256;
			}
		}
		public int XScreenPixels { get; private set; }
		public int YScreenPixels { get; private set; }
		/// <summary>
		/// These four edges use the local position only and leave out the offset provider, unlike
		/// DynamicObstructionRect.
		/// </summary>
		public int TopSubPixel
		{
			get
			{
				return this.YSubPixelLocal - this.HalfHeightSubpixel;
			}
		}
		public int BottomSubPixel
		{
			get
			{
				return this.YSubPixelLocal + this.HalfHeightSubpixel;
			}
		}
		public int LeftSubPixel
		{
			get
			{
				return this.XSubPixelLocal - this.HalfWidthSubpixel;
			}
		}
		public int RightSubPixel
		{
			get
			{
				return this.XSubPixelLocal + this.HalfWidthSubpixel;
			}
		}
		public Point PositionPixel
		{
			get
			{
				return new Point(this.XScreenPixels, this.YScreenPixels);
			}
		}
		/// <summary>
		/// Snapshot taken by StorePositionAtStartOfFrame.
		/// </summary>
		public int VelocityLastFrameX
		{
			get
			{
				return this._velocityLastFrameX;
			}
		}
		public int VelocityLastFrameY
		{
			get
			{
				return this._velocityLastFrameY;
			}
		}
		/// <summary>
		/// True when X velocity is zero now but was nonzero at the start of the frame.
		/// </summary>
		public bool VelocityHaltedX
		{
			get
			{
				return this.VelocityX == 0 && this._velocityLastFrameX != 0;
			}
		}
		public bool VelocityHaltedY
		{
			get
			{
				return this.VelocityY == 0 && this._velocityLastFrameY != 0;
			}
		}
		/// <summary>
		/// Must run before this frame's moves: it clears the nudge flag and snapshots screen
		/// position and velocity, which MovedThisFrame, MovementSinceLastFrame and the Halted
		/// checks compare against.
		/// </summary>
		public virtual void StorePositionAtStartOfFrame()
		{
			this.WasNudgedThisFrame = false;
			this._prevScreenX = this.XScreenPixels;
			this._prevScreenY = this.YScreenPixels;
            this._velocityLastFrameX = this._velocityX;
            this._velocityLastFrameY = this._velocityY;
		}
		/// <summary>
		/// Compares whole pixels, so subpixel motion that stays within the same pixel reports
		/// false.
		/// </summary>
		public bool MovedThisFrame
		{
			get
			{
				return this.XScreenPixels != this._prevScreenX || this.YScreenPixels != this._prevScreenY;
			}
		}
		public Vector2 MovementSinceLastFrame { get; protected set; }
		public Vector2 VelocityChangeSinceLastFrame
		{
			get
			{
				return new Vector2(this.VelocityX - this._velocityLastFrameX, this.VelocityY - this._velocityLastFrameY);
			}
		}
        protected int _velocityX;
        protected int _velocityY;
        /// <summary>
        /// The setter clamps to plus or minus GlobalMaxVelocity; Halt and ClipVelocityToMax write
        /// _velocityX directly and bypass this clamp.
        /// </summary>
        public int VelocityX
        {
            get
            {
                return this._velocityX;
            }
            protected set
            {
                if (value < -Constants.GlobalMaxVelocity || value > Constants.GlobalMaxVelocity)
                {
                    value = ((value >= 0) ? Constants.GlobalMaxVelocity : -Constants.GlobalMaxVelocity);
                }
                this._velocityX = value;
            }
        }
        public int VelocityY
        {
            get
            {
                return this._velocityY;
            }
            protected set
            {
                if (value < -Constants.GlobalMaxVelocity || value > Constants.GlobalMaxVelocity)
                {
                    value = ((value >= 0) ? Constants.GlobalMaxVelocity : -Constants.GlobalMaxVelocity);
                }
                this._velocityY = value;
            }
        }
		protected int _prevScreenX;
        protected int _prevScreenY;
        protected int _velocityLastFrameX;
        protected int _velocityLastFrameY;
		/// <summary>
		/// Moves along one axis per call. It skips the axis only when velocity and nudge are both
		/// zero and the body is not supported; a supported body is recached even without its own
		/// motion. Example: X 2560, velocity 300 and nudge -50 give 2810, which is screen pixel 10.
		/// </summary>
		public virtual void MoveWithVelocity(MovementAxis axis)
		{
			if (axis == MovementAxis.Horizontal)
			{
				if (this._velocityX == 0 && this._xSubPixelsToNudgeThisFrame == 0 && !this.IsSupported)
				{
					return;
				}
				this.XSubPixelLocal += this._velocityX;
				this.XSubPixelLocal += this._xSubPixelsToNudgeThisFrame;
				this._xSubPixelsToNudgeThisFrame = 0;
			}
			else
			{
				if (this._velocityY == 0 && this._ySubPixelsToNudgeThisFrame == 0 && !this.IsSupported)
				{
					return;
				}
				this.YSubPixelLocal += this._velocityY;
				this.YSubPixelLocal += this._ySubPixelsToNudgeThisFrame;
				this._ySubPixelsToNudgeThisFrame = 0;
			}
			this.CacheDynamicObstructionRect();
            // Measured from the frame-start screen position, so after both axis calls it holds the
            // whole frame's pixel movement.
            this.MovementSinceLastFrame = new Vector2(this.XScreenPixels - this._prevScreenX, this.YScreenPixels - this._prevScreenY);
		}
		public void SetVelocityVector(int xSubpixelsPerFrame, int ySubpixelsPerFrame)
		{
			this.VelocityX = xSubpixelsPerFrame;
			this.VelocityY = ySubpixelsPerFrame;
		}
		/// <summary>
		/// Float components are truncated toward zero and pass through the clamping setters.
		/// </summary>
		public void AdjustVelocity(Vector2 v)
		{
			this.VelocityX += (int)v.X;
			this.VelocityY += (int)v.Y;
		}
		/// <summary>
		/// Speeds under 128 subpixels per frame stop outright. Otherwise horizontal velocity
		/// reverses at full size and vertical reverses at half, and then 0.95 friction applies:
		/// VelocityY 400 becomes -200, then -190.
		/// </summary>
		public void Bounce(MovementAxis axis)
		{
			if (axis == MovementAxis.Horizontal)
			{
				if (Math.Abs(this.VelocityX) < 128)
				{
					this.VelocityX = 0;
				}
				else
				{
					this.VelocityX = -this.VelocityX;
				}
				this.ApplyFriction(MovementAxis.Horizontal, 0.95f);
				return;
			}
			if (Math.Abs(this.VelocityY) < 128)
			{
				this.VelocityY = 0;
			}
			else
			{
				this.VelocityY = -this.VelocityY / 2;
			}
			this.ApplyFriction(MovementAxis.Vertical, 0.95f);
		}
		/// <summary>
		/// Ensures at least newVelocity toward the direction and never slows a body already going
		/// faster that way: VelocityX -50 with Right 200 becomes 200, while 500 stays 500. The
		/// result is then clipped on that axis to MaxVelocity.
		/// </summary>
		public void SetMinimumVelocity(Directions direction, int newVelocity)
		{
			if (newVelocity < 0)
			{
				direction = direction.Opposite();
				newVelocity = -newVelocity;
			}
			if (newVelocity > Constants.GlobalMaxVelocity)
			{
				newVelocity = Constants.GlobalMaxVelocity;
			}
			switch (direction)
			{
			case Directions.Left:
				this.VelocityX = Math.Min(this.VelocityX, -newVelocity);
				break;
			case Directions.Right:
				this.VelocityX = Math.Max(this.VelocityX, newVelocity);
				break;
			case Directions.Up:
				this.VelocityY = Math.Min(this.VelocityY, -newVelocity);
				break;
			case Directions.Down:
				this.VelocityY = Math.Max(this.VelocityY, newVelocity);
				break;
			}
			this.ClipVelocityToMax(direction.GetAxis(), this.MaxVelocity);
		}
		/// <summary>
		/// Applies the same Max or Min per direction as SetMinimumVelocity, but without the sign
		/// swap, the global cap or the MaxVelocity clip; other directions throw.
		/// </summary>
		protected void SetMaximumVelocity(Directions d, int newVelocity)
		{
			switch (d)
			{
			case Directions.Right:
				this.VelocityX = Math.Max(this.VelocityX, newVelocity);
				return;
			case Directions.Down:
				this.VelocityY = Math.Max(this.VelocityY, newVelocity);
				return;
			case Directions.Left:
				this.VelocityX = Math.Min(this.VelocityX, -newVelocity);
				return;
			case Directions.Up:
				this.VelocityY = Math.Min(this.VelocityY, -newVelocity);
				return;
			default:
				throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// Writes the field directly and leaves the other axis untouched.
		/// </summary>
		public void Halt(MovementAxis axis)
		{
			if (axis == MovementAxis.Vertical)
			{
				this._velocityY = 0;
				return;
			}
			this._velocityX = 0;
		}
		public void Accelerate(Directions d, int subPixelsPerFrame)
		{
			this.Accelerate(d, subPixelsPerFrame, this.MaxVelocity);
		}
        /// <summary>
        /// Per-body cap applied by the two-argument Accelerate and by SetMinimumVelocity; it starts
        /// at TerminalVelocity.
        /// </summary>
        public int MaxVelocity = Constants.TerminalVelocity;
		/// <summary>
		/// Adds to the axis velocity through the clamping setter, then clips the axis to max.
		/// Example: VelocityY 900, Down 200 and max 1000 gives 1100 and then 1000, provided the
		/// global limit is not lower. Other directions throw.
		/// </summary>
		public void Accelerate(Directions d, int subPixelsPerFrame, int max)
		{
			switch (d)
			{
			case Directions.Left:
				this.VelocityX -= subPixelsPerFrame;
				break;
			case Directions.Right:
				this.VelocityX += subPixelsPerFrame;
				break;
			case Directions.Up:
				this.VelocityY -= subPixelsPerFrame;
				break;
			case Directions.Down:
				this.VelocityY += subPixelsPerFrame;
				break;
			default:
				throw new InvalidOperationException();
			}
			this.ClipVelocityToMax(d.GetAxis(), max);
		}
		/// <summary>
		/// Scales and truncates toward zero: 0.95 times -150 is -142.5, which becomes -142. Factors
		/// outside 0 to 1 throw.
		/// </summary>
		public void ApplyFriction(MovementAxis axis, float frc)
		{
			if (frc < 0f || frc > 1f)
			{
				throw new ArgumentException("Friction must be between 0 and 1.");
			}
			if (axis == MovementAxis.Horizontal)
			{
				this.VelocityX = (int)(frc * this.VelocityX);
				return;
			}
			this.VelocityY = (int)(frc * this.VelocityY);
		}
		/// <summary>
		/// Writes the fields directly, so it only limits magnitude on the chosen axis.
		/// </summary>
		public void ClipVelocityToMax(MovementAxis axis, int maximum)
		{
			if (axis == MovementAxis.Horizontal)
			{
				if (this._velocityX > maximum)
				{
					this._velocityX = maximum;
					return;
				}
				if (this._velocityX < -maximum)
				{
					this._velocityX = -maximum;
					return;
				}
			}
			else
			{
				if (this._velocityY > maximum)
				{
					this._velocityY = maximum;
					return;
				}
				if (this._velocityY < -maximum)
				{
					this._velocityY = -maximum;
				}
			}
		}
		/// <summary>
		/// A zero offset used as the default OffsetProvider; the private constructor leaves
		/// Instance as its only object.
		/// </summary>
		protected class DefaultOffsetProvider : IOffsetProvider
		{
			private DefaultOffsetProvider()
			{
			}
			public static readonly IOffsetProvider Instance = new Body.DefaultOffsetProvider();
			public int XSubPixelLocal
			{
				get
				{
					return 0;
				}
			}
			public int YSubPixelLocal
			{
				get
				{
					return 0;
				}
			}
		}
		/// <summary>
		/// Each pair of &gt;= and &lt;= tests means equality, so Down means rm's bottom equals rw's
		/// top with strictly overlapping horizontal spans. Edges that touch only at a corner fail
		/// the strict span test and give None. The checks run in the order Down, Right, Left, Up.
		/// </summary>
		public static Directions GetSharedEdge(Rectangle rm, Rectangle rw)
		{
			if (rm.Bottom >= rw.Top && rm.Bottom <= rw.Top && rm.Right > rw.Left && rm.Left < rw.Right)
			{
				return Directions.Down;
			}
			if (rm.Right >= rw.Left && rm.Right <= rw.Left && rm.Bottom > rw.Top && rm.Top < rw.Bottom)
			{
				return Directions.Right;
			}
			if (rm.Left >= rw.Right && rm.Left <= rw.Right && rm.Bottom > rw.Top && rm.Top < rw.Bottom)
			{
				return Directions.Left;
			}
			if (rm.Top >= rw.Bottom && rm.Top <= rw.Bottom && rm.Right > rw.Left && rm.Left < rw.Right)
			{
				return Directions.Up;
			}
			return Directions.None;
		}
		/// <summary>
		/// By FeetDirection, the feet edge must exactly meet the floor's opposite edge, with strict
		/// overlap on the other axis. Any other FeetDirection returns false. Both rectangles
		/// include the offset providers.
		/// </summary>
		public bool IsStandingOn(KinematicBody possibleFloor)
		{
			Rectangle myRect = this.DynamicObstructionRect;
			Rectangle floorRect = possibleFloor.DynamicObstructionRect;
			switch (this.FeetDirection)
			{
			case Directions.Down:
				if (myRect.Left < floorRect.Right && myRect.Right > floorRect.Left && myRect.Bottom == floorRect.Top)
				{
					return true;
				}
				break;
			case Directions.Right:
				if (myRect.Top < floorRect.Bottom && myRect.Bottom > floorRect.Top && myRect.Right == floorRect.Left)
				{
					return true;
				}
				break;
			case Directions.Up:
				if (myRect.Left < floorRect.Right && myRect.Right > floorRect.Left && myRect.Top == floorRect.Bottom)
				{
					return true;
				}
				break;
			case Directions.Left:
				if (myRect.Top < floorRect.Bottom && myRect.Bottom > floorRect.Top && myRect.Left == floorRect.Right)
				{
					return true;
				}
				break;
			}
			return false;
		}
		/// <summary>
		/// Exclusions run first, including the floor being null or being this same body. After
		/// that, touching a floor that is itself supported gives FullySupported, while touching an
		/// unsupported floor gives SupportedByFallingObject.
		/// </summary>
		public BodySupportStates GetSupportedStatus(KinematicBody possibleFloor)
		{
			if (this.CannotBeSupported)
			{
				return BodySupportStates.Unsupported;
			}
			if (this.Stationary)
			{
				return BodySupportStates.Unsupported;
			}
			if (possibleFloor == null)
			{
				return BodySupportStates.Unsupported;
			}
			if (this == possibleFloor)
			{
				return BodySupportStates.Unsupported;
			}
			if (this is KinematicBody && possibleFloor.Clipper.ClipsNothing)
			{
				return BodySupportStates.Unsupported;
			}
			if (this is DynamicBody && !possibleFloor.Clipper.ClipsDynamics)
			{
				return BodySupportStates.Unsupported;
			}
			if (this.IsStandingOn(possibleFloor))
			{
				if (possibleFloor.IsSupported)
				{
					return BodySupportStates.FullySupported;
				}
				return BodySupportStates.SupportedByFallingObject;
			}
			return BodySupportStates.Unsupported;
		}
		public Rectangle DynamicObstructionRect { get; private set; }
		/// <summary>
		/// Strict comparisons mean rectangles that only share an edge do not collide; it reads the
		/// cached edges, not the live rectangle.
		/// </summary>
		public static bool CollidesWithDynamic(Body body1, Body body2)
		{
			return body1.CachedDynamicRight > body2.CachedDynamicLeft && body1.CachedDynamicBottom > body2.CachedDynamicTop && body1.CachedDynamicLeft < body2.CachedDynamicRight && body1.CachedDynamicTop < body2.CachedDynamicBottom;
		}
		/// <summary>
		/// Uses movement relative to checkBody, so two bodies moving together report None on that
		/// axis.
		/// </summary>
		public static Directions GetClippingEdgeByRelativeMovement(Body movingBody, Body checkBody, MovementAxis axis)
		{
			Vector2 relativeMovement = movingBody.MovementSinceLastFrame - checkBody.MovementSinceLastFrame;
			if (axis == MovementAxis.Horizontal)
			{
				if (relativeMovement.X < 0f)
				{
					return Directions.Left;
				}
				if (relativeMovement.X > 0f)
				{
					return Directions.Right;
				}
			}
			else
			{
				if (relativeMovement.Y > 0f)
				{
					return Directions.Down;
				}
				if (relativeMovement.Y < 0f)
				{
					return Directions.Up;
				}
			}
			return Directions.None;
		}
		/// <summary>
		/// Resolves along the axis where the overlap is thinner, with ties going horizontal, and
		/// returns that thickness in delta. Example: an overlap 3 high and 10 wide gives delta 3,
		/// and Up if body1 is lower on screen.
		/// </summary>
		public static Directions GetOrientationWith(Body body1, Body body2, out int delta, MovementAxis axis)
		{
			Rectangle overlap = Rectangle.Intersect(body1.DynamicObstructionRect, body2.DynamicObstructionRect);
			if (overlap.Height < overlap.Width)
			{
				delta = overlap.Height;
				if (body1.YScreenPixels > body2.YScreenPixels)
				{
					return Directions.Up;
				}
				return Directions.Down;
			}
			else
			{
				delta = overlap.Width;
				if (body1.XScreenPixels > body2.XScreenPixels)
				{
					return Directions.Left;
				}
				return Directions.Right;
			}
		}
		/// <summary>
		/// max is the room extent in pixels on the given axis. The vertical branch tests the bottom
		/// before the top, and the event fires only for partial or complete exits.
		/// </summary>
		public void CheckWithinRoomBounds(MovementAxis axis, int max)
		{
			Directions leaveDirection = Directions.None;
			RoomBoundsState roomBoundsState = RoomBoundsState.WithinRoom;
			Rectangle dynamicObstructionRect = this.DynamicObstructionRect;
			if (axis == MovementAxis.Horizontal)
			{
				if (dynamicObstructionRect.Left < 0)
				{
					leaveDirection = Directions.Left;
					if (dynamicObstructionRect.Right <= 0)
					{
						roomBoundsState = RoomBoundsState.CompletelyLeftRoom;
					}
					else
					{
						roomBoundsState = RoomBoundsState.PartiallyLeavingRoom;
					}
				}
				else if (dynamicObstructionRect.Right >= max)
				{
					leaveDirection = Directions.Right;
					if (dynamicObstructionRect.Left >= max)
					{
						roomBoundsState = RoomBoundsState.CompletelyLeftRoom;
					}
					else
					{
						roomBoundsState = RoomBoundsState.PartiallyLeavingRoom;
					}
				}
			}
			else if (dynamicObstructionRect.Bottom >= max)
			{
				leaveDirection = Directions.Down;
				if (dynamicObstructionRect.Top >= max)
				{
					roomBoundsState = RoomBoundsState.CompletelyLeftRoom;
				}
				else
				{
					roomBoundsState = RoomBoundsState.PartiallyLeavingRoom;
				}
			}
			else
			{
				if (dynamicObstructionRect.Top < 0)
				{
					leaveDirection = Directions.Up;
					if (dynamicObstructionRect.Bottom <= 0)
					{
						roomBoundsState = RoomBoundsState.CompletelyLeftRoom;
					}
					else
					{
						roomBoundsState = RoomBoundsState.PartiallyLeavingRoom;
					}
				}
			}
			if (roomBoundsState != RoomBoundsState.WithinRoom && this.LeavingRoom != null)
			{
				this.LeavingRoom(this, roomBoundsState, leaveDirection);
			}
		}
		/// <summary>
		/// Fractions print as raw 0 to 255 subpixel counts, not decimals.
		/// </summary>
		public override string ToString()
		{
			return string.Concat(new object[]
			{
				this.Name,
				" [",
				this.XScreenPixels,
				".",
				this.XFractional,
				",",
				this.YScreenPixels,
				".",
				this.YFractional,
				"], Velocity[",
				this.VelocityX,
				",",
				this.VelocityY,
				"]"
			});
		}
		public Directions GravityDirection = Directions.Down;
		protected abstract void ApplyGravity();
		/// <summary>
		/// Read by IsStandingOn to choose which edge has to touch the floor.
		/// </summary>
		public Directions FeetDirection = Directions.Down;
		private Point _warpTargetPosition = Body.EmptyPoint;
		/// <summary>
		/// Defaults of 2048 subpixels are 8 pixels, giving a 16 by 16 pixel body.
		/// </summary>
		public int HalfWidthSubpixel = 2048;
		public int HalfHeightSubpixel = 2048;
		public abstract bool IsSupported { get; }
		public abstract void Update();
	}
	/// <summary>
	/// Turns a ClippingModes value into flags that support checks read; Suspend clears them all and
	/// Resume rebuilds them from the mode.
	/// </summary>
	public class Clipper
	{
		/// <summary>
		/// The initializer is always replaced by the constructor argument.
		/// </summary>
		private readonly ClippingModes ClippingMode = ClippingModes.ClipsAllBodyTypes;
		public Clipper(ClippingModes mode)
		{
			this.ClippingMode = mode;
			this.Resume();
		}
		public bool ClipsDynamics { get; private set; }
		public bool ClipsWeightedKinematics { get; private set; }
		public bool ClipsNonWeightedKinematics { get; private set; }
		public bool ClipsNothing { get; private set; }
		public void Suspend()
		{
			this.ClipsDynamics = false;
			this.ClipsWeightedKinematics = false;
			this.ClipsNonWeightedKinematics = false;
			this.ClipsNothing = true;
		}
		/// <summary>
		/// A mode not listed here leaves the flags as they were.
		/// </summary>
		public void Resume()
		{
			switch (this.ClippingMode)
			{
			case ClippingModes.ClipsAllBodyTypes:
				this.ClipsDynamics = true;
				this.ClipsNonWeightedKinematics = true;
				this.ClipsWeightedKinematics = true;
				this.ClipsNothing = false;
				return;
			case ClippingModes.ClipsWeightedBodiesOnly:
				this.ClipsDynamics = true;
				this.ClipsNonWeightedKinematics = false;
				this.ClipsWeightedKinematics = true;
				this.ClipsNothing = false;
				return;
			case ClippingModes.ClipsKinematicsOnly:
				this.ClipsDynamics = false;
				this.ClipsNonWeightedKinematics = true;
				this.ClipsWeightedKinematics = true;
				this.ClipsNothing = false;
				return;
			case ClippingModes.IntangibleToAll:
				this.ClipsDynamics = false;
				this.ClipsNonWeightedKinematics = false;
				this.ClipsWeightedKinematics = false;
				this.ClipsNothing = true;
				return;
			}
		}
	}
}
