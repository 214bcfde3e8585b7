/*
 * A freely moving body that falls under gravity until it rests on a kinematic floor and is pushed
 * back out of kinematic walls by clipping. Assigning SupportingBody moves the SurfaceStatusChanged
 * subscription to the new floor and rebases the local sub-pixel position on that floor's offset
 * provider, so the body's coordinates follow the floor it stands on. In the collision service's
 * update, StorePositionAtStartOfFrame runs first, then movement and clipping.
 * CheckSupportingBodyStatus and TryFindNewSupportingBody follow for bodies that need a support
 * check, and Update runs last, bounding velocity against the feet or applying gravity.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Physics
{
    public class DynamicBody : Body
    {
        /// <summary>
        /// When set, CanClingTo refuses any wall whose SurfaceFriction is above 0.9, even for a
        /// Down edge, before any other test.
        /// </summary>
        public bool HatesIce;
        /// <summary>
        /// Any value other than Ground makes IsWallZoomer true, so ClipToEdge halts the body and
        /// attaches it to every wall it clips against.
        /// </summary>
        public ZoomerTypes ZoomerType = ZoomerTypes.Ground;
        /// <summary>
        /// When true, ClipToEdge calls Bounce instead of bounding velocity, and a clip on the
        /// gravity edge no longer halts the body or sets its support.
        /// </summary>
        public bool Bounces = false;
        private KinematicBody _supportingBody;

        /// <summary>
        /// Makes the collision service choose the clip edge from Body.GetOrientationWith, accepted
        /// only when the reported difference is under 16, instead of from relative movement.
        /// </summary>
        public bool IsUsingOrientationCollisionMode;
        public bool SuspendFindSupportingFloor;
        /// <summary>
        /// Forces a support check every frame even without gravity. When the floor is lost,
        /// LostSupportingFloor is raised, or, if the old floor expired or stopped clipping
        /// dynamics, crawling ends and horizontal motion halts.
        /// </summary>
        public bool CrawlAroundEdges;

        private bool _wasSupportedLastFrame;

        /// <summary>
        /// Fires if the dynamic is about to change its position because of a collision.
        /// </summary>
        public event ClipEventHandler BeforeClip;

        /// <summary>
        /// Fires after the dynamic has changed its position because of a collision.
        /// </summary>
        public event ClipEventHandler AfterClip;

        /// <summary>
        /// Fires when a crawling body loses track of its supporting floor and the dynamic
        /// must twaddle around the edge of a corner to find a new wall.
        /// </summary>
        public event ClipEventHandler LostSupportingFloor;

        /// <summary>
        /// Both flags are fixed for the body's lifetime, since their setters are private to the
        /// class.
        /// </summary>
        public DynamicBody(bool alwaysIgnoreClipping, bool alwaysIgnoreCollisions)
        {
            AlwaysIgnoreClipping = alwaysIgnoreClipping;
            AlwaysIgnoreCollisions = alwaysIgnoreCollisions;
        }

        public bool AlwaysIgnoreClipping
        {
            get;
            private set;
        }

        public bool IsWallZoomer
        {
            get { return ZoomerType != ZoomerTypes.Ground; }
        }

        /// <summary>
        /// Temporary solution for clipping ONLY 
        /// while dynamic is carried.
        /// </summary>
        public bool SuspendClipping
        {
            get;
            set;
        }

        /// <summary>
        /// When false, the collision service's clipping check returns at once, so walls never push
        /// this body out.
        /// </summary>
        public bool ClippingEnabled
        {
            get { return !SuspendClipping && !AlwaysIgnoreClipping; }
        }

        /// <summary>
        /// Support has no flag of its own: the body counts as supported exactly while
        /// SupportingBody is non-null.
        /// </summary>
        public override bool IsSupported
        {
            get
            {
                return SupportingBody != null;
            }
        }

        /// <summary>
        /// Reads the snapshot taken in StorePositionAtStartOfFrame, so it reports support as of the
        /// start of the current frame.
        /// </summary>
        public bool WasSupportedLastFrame
        {
            get
            {
                return SupportingBodyLastFrame != null;
            }
        }

        public KinematicBody SupportingBody
        {
            get { return _supportingBody; }
            set
            {
                // Reassigning the same floor is a no-op, so the offset is never rebased twice for
                // the same floor.
                if (_supportingBody == value)
                {
                    return;
                }
                // The old floor is unsubscribed before the new one is hooked, so the body listens
                // to at most one floor's surface changes.
                if (_supportingBody != null)
                {
                    _supportingBody.SurfaceStatusChanged -= _supportingBody_SurfaceStatusChanged;
                }
                if (value != null)
                {
                    value.SurfaceStatusChanged += _supportingBody_SurfaceStatusChanged;
                }
                _supportingBody = value;
                // Rebasing must follow the field change so the body's local position becomes
                // relative to the new floor, or to the default provider when cleared.
                LinkOffsetProvider(_supportingBody);
                CacheDynamicObstructionRect();

            }
        }

        /// <summary>
        /// A surface change on the current floor is answered by bumping that floor from above, as
        /// if landing on it again.
        /// </summary>
        protected virtual void _supportingBody_SurfaceStatusChanged(object sender, EventArgs e)
        {
            _supportingBody.OnBump(this, Directions.Down);
        }

        public KinematicBody SupportingBodyLastFrame
        {
            get;
            private set;
        }

        /// <summary>
        /// Order matters: the friction test runs first, then a Down edge is always accepted, and
        /// only then must the wall permit clinging. Because Down has already returned, Ground
        /// always yields false in the switch, CanWalkUpWalls accepts Left or Right but not Up, and
        /// CanWalkOnCeilings accepts all.
        /// </summary>
        public static bool CanClingTo(DynamicBody dynamicBody, KinematicBody wall, Directions direction)
        {
            if (wall.SurfaceFriction > 0.9f && dynamicBody.HatesIce)
            {
                return false;
            }

            if (direction == Directions.Down)
                return true;

            if (!wall.ZoomerCanClingTo(dynamicBody))
                return false;

            switch (dynamicBody.ZoomerType)
            {
                case ZoomerTypes.Ground:
                    return (direction == Directions.Down);
                case ZoomerTypes.CanWalkUpWalls:
                    return (direction != Directions.Up);
                case ZoomerTypes.CanWalkOnCeilings:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Unlinks any non-default provider first, then subtracts the new provider's offset. For
        /// example, local X 700 on a floor offset by 300 becomes 1000 after unlinking, then 500
        /// when linked to a floor offset by 500.
        /// </summary>
        void LinkOffsetProvider(IOffsetProvider provider)
        {
            if (provider == OffsetProvider)
            {
                return;
            }
            if (OffsetProvider != DefaultOffsetProvider.Instance)
            {
                UnlinkOffsetProvider();
            }
            if (provider == null)
            {
                OffsetProvider = DefaultOffsetProvider.Instance;
            }
            else
            {
                OffsetProvider = provider;
            }
            XSubPixelLocal -= OffsetProvider.XSubPixelLocal;
            YSubPixelLocal -= OffsetProvider.YSubPixelLocal;
        }
        /// <summary>
        /// Adds the current provider's offset back into the local sub-pixels and reverts to the
        /// default provider; it does nothing when already on the default.
        /// </summary>
        void UnlinkOffsetProvider()
        {
            if (OffsetProvider is DefaultOffsetProvider)
            {
                return;
            }
            XSubPixelLocal += OffsetProvider.XSubPixelLocal;
            YSubPixelLocal += OffsetProvider.YSubPixelLocal;
            OffsetProvider = DefaultOffsetProvider.Instance;
        }

        /// <summary>
        /// Checks the currently supporting body (if any) to see 
        /// if it is still valid. If the parent is NULL or is dead
        /// the currently supported state is cleared.
        /// </summary>
        public void CheckSupportingBodyStatus()
        {
            if (CannotBeSupported)
            {
                // Support is cleared here, but the method continues rather than returning.
                SupportingBody = null;
            }
            // Non-collidable bodies keep whatever support remains and skip the checks below.
            if (!CanCollide)
            {
                return;
            }
            if (IsSupported)
            {
                if (SupportingBody.IsExpired || !SupportingBody.Clipper.ClipsDynamics)
                {
                    SupportingBody = null;
                }
                else
                {
                    if (!IsStandingOn(SupportingBody))
                    {
                        SupportingBody = null;
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to find a new floor that the body is now supported by.
        /// </summary>
        /// <param name="clipToEdge">If True, the body will clip to the edge of the floor it finds.</param>
        public void TryFindNewSupportingBody(bool clipToEdge)
        {
            if (CannotBeSupported)
            {
                return;
            }
            // The search result replaces the current support even when it is null.
            SupportingBody = CollisionProvider.FindSupportingFloor(this);
            if (SupportingBody != null)
            {
                if (clipToEdge)
                {
                    // With clipToEdge the feet are snapped onto the found floor. Otherwise the
                    // floor is only bumped.
                    ClipToEdge(SupportingBody, FeetDirection);
                }
                else
                {
                    SupportingBody.OnBump(this, FeetDirection);
                }
            }
            else if (WasSupportedLastFrame && CrawlAroundEdges)
            {
                // Runs only when no floor was found now, one existed at frame start, and the body
                // crawls.
                if (SupportingBodyLastFrame.IsExpired || !SupportingBodyLastFrame.Clipper.ClipsDynamics)
                {
                    // end crawl and just fall
                    CrawlAroundEdges = false;
                    Halt(MovementAxis.Horizontal);
                }
                else if (LostSupportingFloor != null)
                {
                    LostSupportingFloor(this, SupportingBodyLastFrame, FeetDirection);
                }
            }
        }

        public override void StorePositionAtStartOfFrame()
        {
            // Taken before the base snapshot so WasSupportedLastFrame compares against this
            // frame's starting support.
            SupportingBodyLastFrame = SupportingBody;
            base.StorePositionAtStartOfFrame();
        }

        protected override void ApplyGravity()
        {
            if (!AffectedByGravity) 
                return;

            Accelerate(GravityDirection, Constants.GravitySubPixelsPerFrameSquared);
        }

        public override void Update()
        {
            if (IsSupported)
            {
                // While supported, gravity is skipped and the maximum velocity away from the feet
                // is set to zero.
                SetMaximumVelocity(FeetDirection.Opposite(), 0);
            }
            else
            {
                ApplyGravity();
            }
            _wasSupportedLastFrame = IsSupported;
        }

        /// <summary>
        /// myEdge is this body's own edge that meets the wall. Its position is set from the wall's
        /// opposite edge and half of this body's size, minus the provider offset to stay local. For
        /// example, with wall left at 3200, half width 160 and offset 0, a Right clip sets X to
        /// 3040.
        /// </summary>
        public void ClipToEdge(KinematicBody wall, Directions myEdge)
        {
            if (BeforeClip != null)
            {
                BeforeClip(this, wall, myEdge);
            }

            switch (myEdge)
            {
                case Directions.Left:
                    // move our left up to the wall's right
                    XSubPixelLocal = (wall.RightSubPixel + HalfWidthSubpixel) - OffsetProvider.XSubPixelLocal;
                    if (Bounces)
                        Bounce(MovementAxis.Horizontal);
                    else
                    {
                        // Velocity on this axis is bounded by the wall's own velocity, with the
                        // sign chosen per edge, so the body moves along with a moving wall.
                        SetMinimumVelocity(Directions.Left, -wall.VelocityX);
                        SetMaximumVelocity(Directions.Right, wall.VelocityX);
                    }
                    break;
                case Directions.Right:
                    // move your right to the wall's left
                    XSubPixelLocal = (wall.LeftSubPixel - HalfWidthSubpixel) - OffsetProvider.XSubPixelLocal;
                    if (Bounces)
                        Bounce(MovementAxis.Horizontal);
                    else
                    {
                        SetMinimumVelocity(Directions.Right, wall.VelocityX);
                        SetMaximumVelocity(Directions.Left, -wall.VelocityX);
                    }
                    break;
                case Directions.Up:
                    // move your top to the wall's bottom
                    YSubPixelLocal = (wall.BottomSubPixel + HalfHeightSubpixel) - OffsetProvider.YSubPixelLocal;
                    if (Bounces)
                        Bounce(MovementAxis.Vertical);
                    else
                    {
                        SetMinimumVelocity(Directions.Up, -wall.VelocityY);
                        SetMaximumVelocity(Directions.Down, wall.VelocityY);
                    }
                    break;
                case Directions.Down:
                    // move your bottom to the wall's top
                    YSubPixelLocal = (wall.TopSubPixel - HalfHeightSubpixel) - OffsetProvider.YSubPixelLocal;
                    if (Bounces)
                        Bounce(MovementAxis.Vertical);
                    else
                    {
                        SetMinimumVelocity(Directions.Down, wall.VelocityY);
                        SetMaximumVelocity(Directions.Up, -wall.VelocityY);
                    }
                    break;
                default:
                    // None or any other value throws, so callers must pass a real edge.
                    throw new ArgumentException("Attempted to clip with edge " + myEdge);
            }

            // Recached straight after moving so later overlap tests in the same pass see the new
            // position.
            CacheDynamicObstructionRect();

            // Halting and attaching support happen for a non-bouncing clip on the gravity edge, or
            // for any edge when the body is a wall zoomer.
            bool doHalt = false;

            // Kill mIy if clipping to an edge that is the same as our GravityDirection
            if (!Bounces && AffectedByGravity && GravityDirection == myEdge)
            {
                doHalt = true;
            }
            // Kill mIy if clipping to a wall or the ceiling
            else if(IsWallZoomer)
            {
                doHalt = true;
            }

            if (doHalt)
            {
                Halt(myEdge.GetAxis());
                SupportingBody = wall;
            }


            // AfterClip sees the final position, halt and support; the collision service forwards
            // it to OnClip.
            if (AfterClip != null)
            {
                AfterClip(this, wall, myEdge);
            }

            wall.OnBump(this, myEdge);
        }

        public override void WarpTo(int x, int y)
        {
            // Unlinking first turns the local sub-pixels back into provider-free values before the
            // base sets the new position.
            UnlinkOffsetProvider();
            base.WarpTo(x, y);
        }
    }
}
