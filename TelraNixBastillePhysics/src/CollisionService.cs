using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Physics
{
    /// <summary>
    /// Broad-phase grid of screen sectors plus narrow-phase checks. Bodies join and leave only
    /// inside Update, through the pending lists, so no list walked by a foreach is changed during
    /// the walk.
    /// </summary>
    public class CollisionService
    {
        private readonly List<ScreenSector> _screenSectorList;
        /// <summary>
        /// Indexed [row][column]; GetSectorForPosition reads the column count from row 0.
        /// </summary>
        private readonly ScreenSector[][] _screenSectorTable;

        private readonly int ScreenXMax;
        private readonly int ScreenYMax;

        /// <summary>
        /// Sector each body was last placed in. Every body in _allBodies has an entry. The indexer
        /// lookups below throw KeyNotFoundException for a body still only queued in _bodiesToAdd.
        /// </summary>
        private Dictionary<Body, ScreenSector> _bodyTable = new Dictionary<Body, ScreenSector>();
        private List<Body> _allBodies = new List<Body>();
        private List<Body> _bodiesToRemove = new List<Body>();
        private List<Body> _bodiesToAdd = new List<Body>();

        private static int _recursionControlWatchdogCounter;

        public CollisionService(int screenWidthPx, int screenHeightPx)
        {
            ScreenXMax = screenWidthPx;
            ScreenYMax = screenHeightPx;

            _screenSectorList = new List<ScreenSector>();
            // Integer division drops any trailing strip narrower than one sector. Positions in
            // that strip clamp to the last column or row.
            _screenSectorTable = ScreenSector.BuildScreenSectors(screenWidthPx / ScreenSector.CollisionSectorSize, screenHeightPx / ScreenSector.CollisionSectorSize, _screenSectorList);
        }

        public void ReassignBodiesToProperSectors()
        {
            foreach (var body in _allBodies)
            {
                // Stationary bodies keep the sector they got when admitted, whatever their
                // position becomes.
                if (body.Stationary)
                {
                    // No reassigning stationary bodies
                    continue;
                }
                var rectSector = GetSectorForPosition(body.XScreenPixels, body.YScreenPixels);

                // The body is checked against the sector its position maps to, not the one
                // recorded in _bodyTable. Only a mismatch costs a remove and re-add.
                if (!rectSector.ContainsBody(body))
                {
                    _bodyTable[body].RemoveBody(body);
                    SetProperSectorFor(body);
                }
            }
        }

        private ScreenSector GetSectorForPosition(int screenX, int screenY)
        {
            // Division truncates toward zero, so with S = CollisionSectorSize every x from -S+1 to
            // S-1 lands in column 0. Anything further off screen clamps to the edge column or row
            // instead of indexing out of range. Example: x = 2*S + 5 gives column 2.
            var sectorColumnIndex = screenX / ScreenSector.CollisionSectorSize;
            if (sectorColumnIndex < 0) sectorColumnIndex = 0;
            else if (sectorColumnIndex >= _screenSectorTable[0].Length) sectorColumnIndex = _screenSectorTable[0].Length - 1;

            var sectorRowIndex = screenY / ScreenSector.CollisionSectorSize;
            if (sectorRowIndex < 0) sectorRowIndex = 0;
            if (sectorRowIndex >= _screenSectorTable.Length) sectorRowIndex = _screenSectorTable.Length - 1;

            return _screenSectorTable[sectorRowIndex][sectorColumnIndex];
        }


        private void SetProperSectorFor(Body body)
        {
            var rectSector = GetSectorForPosition(body.XScreenPixels, body.YScreenPixels);

            rectSector.AddBody(body);
            _bodyTable[body] = rectSector;
        }

        public static bool CanBlock(KinematicBody movingBody, KinematicBody potentialWall)
        {
            // Expired walls never block, whatever their clipper flags.
            if (potentialWall.IsExpired) return false;

            // If the moving body is affected by gravity also check to see if the 
            // wall allows clipping for gravity-affected (presumably) dynamic bodies
            if (movingBody.AffectedByGravity)
            {
                if (!potentialWall.Clipper.ClipsWeightedKinematics)
                {
                    return false;
                }
            }
            else
            {
                if (!potentialWall.Clipper.ClipsNonWeightedKinematics)
                {
                    return false;
                }
            }

            return true;
        }
        
        public bool IsBlockedByKinematic(KinematicBody checkBody)
        {
            var rectSector = _bodyTable[checkBody];

            foreach (var adjacentSector in rectSector.AdjacentSectors)
            {
                foreach (var potentialWall in adjacentSector.KinematicBodies)
                {
                    if (potentialWall == checkBody) continue;
                    if (!CanBlock(checkBody, potentialWall)) continue;
                    
                    // Consider the body blocked only if it can be blocked 
                    // from the direction it is trying to move
                    var blockArea = checkBody.KinematicObstructionRect;
                    if (blockArea.Intersects(potentialWall.KinematicObstructionRect))
                        return true;
                    // Testing the wall's previous rect as well means a wall that moved off the
                    // spot this frame still blocks.
                    if (checkBody.KinematicObstructionRect.Intersects(potentialWall.KinematicObstructionRectPrev))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the push chain. A blocking wall that can be pushed is tested in turn as a mover
        /// with one less force. Returns the first wall of a chain that ends in an unpushable body,
        /// or null when everything ahead can move. On null, every mover along the way has been
        /// added to pushableKinematicsList, deepest first. Bodies from a branch that moved freely
        /// stay in the list even if a later wall blocks.
        /// </summary>
        public KinematicBody GetBlockingKinematic(KinematicBody movingBody, Directions d, int force, int velocity, List<KinematicBody> pushableKinematicsList)
        {
            if (movingBody.IsExpired) return null;

            var rectSector = _bodyTable[movingBody];

            foreach (var adjacentSector in rectSector.AdjacentSectors)
            {
                foreach (var potentialWall in adjacentSector.KinematicBodies)
                {
                    if (potentialWall == movingBody)
                        continue; // never collide with self

                    // If the moving body is affected by gravity also check to see if the 
                    // wall allows clipping for gravity-affected (presumably) dynamic bodies

                    if (!CanBlock(movingBody, potentialWall)) continue;

                    // If the moving body said it could fit through the moving wall, call it good
                    var blocker = potentialWall.CollidesWithMeKinematic(movingBody, d, velocity);
                    // OnBump fires for every wall the mover touches, before it is known whether
                    // that wall gives way.
                    if (blocker) potentialWall.OnBump(movingBody, d);
                    if (!blocker)
                    {
                        // nothing to do
                    }
                    else if (potentialWall.CannotBePushedBy(d, force))
                    {
                        return potentialWall;
                    }
                    else
                    {
                        _recursionControlWatchdogCounter++;

                        var blockingBody = GetBlockingKinematic(potentialWall, d, force - 1, velocity,
                            pushableKinematicsList);
                        // A blocked chain reports this wall, its first link, rather than the
                        // deeper body that stopped it.
                        if (blockingBody != null) return potentialWall;
                    }
                }
            }

            // Null when the caller only wants a yes or no, as PushBodiesRestingOnMe does with
            // force 0.
            if (pushableKinematicsList != null)
            {
                // Contains keeps a body reached by two routes from being listed twice.
                if (!pushableKinematicsList.Contains(movingBody) && !movingBody.IsExpired)
                    pushableKinematicsList.Add(movingBody);
            }
            return null;
        }

        public static void ResetRecursionWatchdog()
        {
            _recursionControlWatchdogCounter = 0;
        }

        /// <summary>
        /// Returns the first body found, in sector order, that fully supports this one. Partial
        /// support is ignored here.
        /// </summary>
        public KinematicBody FindSupportingFloor(DynamicBody body)
        {
            var rectSector = _bodyTable[body];

            foreach (var adjacentSector in rectSector.AdjacentSectors)
            {
                foreach (var wall in adjacentSector.AllBodies)
                {
                    if (body.GetSupportedStatus(wall as KinematicBody) == BodySupportStates.FullySupported)
                    {
                        return wall as KinematicBody;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each foot is the matching edge of DynamicObstructionRect. Any floor not reported
        /// Unsupported counts, partial support included.
        /// </summary>
        public FeetSupportedStatuses GetFeetSupportedStatus(DynamicBody creatureBody)
        {
            if (creatureBody.IsExpired) return FeetSupportedStatuses.Unsupported;

            var bound = creatureBody.DynamicObstructionRect;
            var left = bound.X;
            var right = bound.Right;

            var leftSupported = false;
            var rightSupported = false;

            var rectSector = _bodyTable[creatureBody];

            foreach (var adjacentSector in rectSector.AdjacentSectors)
            {
                foreach (var floor in adjacentSector.AllBodies)
                {
                    if (floor == creatureBody)
                        continue;

                    var kinematic = floor as KinematicBody;
                    if ((kinematic != null) && (creatureBody.GetSupportedStatus(kinematic) != BodySupportStates.Unsupported))
                    {
                        int floorLeft, floorRight;
                        floorLeft = floor.DynamicObstructionRect.Left;
                        floorRight = floor.DynamicObstructionRect.Right;

                        // Half-open ranges: left in [floorLeft, floorRight), right in (floorLeft,
                        // floorRight]. A left edge at 16 counts for a floor starting at 16, not
                        // one ending there. Example: body 10..26 over floor 0..16 gives the left
                        // foot only, so LeftSupported.
                        if ((left >= floorLeft) && (left < floorRight))
                            leftSupported = true;
                        if ((right <= floorRight) && (right > floorLeft))
                            rightSupported = true;
                    }
                }
            }

            if (leftSupported)
            {
                if (rightSupported)
                    return FeetSupportedStatuses.FullySupported;
                else
                    return FeetSupportedStatuses.LeftSupported;
            }
            if (rightSupported)
                return FeetSupportedStatuses.RightSupported;
            else
                return FeetSupportedStatuses.Unsupported;
        }

        /// <summary>
        /// Tells whether the straight line between the centres of two bodies is free of
        /// walls, i.e. of kinematic bodies that clip dynamic bodies.
        /// </summary>
        public bool LineOfSightBetweenBodies(Body viewer, Body target)
        {
            var from = new Vector2(viewer.XScreenPixels, viewer.YScreenPixels);
            var to = new Vector2(target.XScreenPixels, target.YScreenPixels);

            // Every body is scanned rather than adjacent sectors, since the segment can cross any
            // number of sectors. Queued bodies are not seen.
            foreach (var body in _allBodies)
            {
                var wall = body as KinematicBody;
                if (wall == null || wall == viewer || wall == target || wall.IsExpired || !wall.Clipper.ClipsDynamics)
                    continue;

                if (SegmentCrossesRect(from, to, wall.DynamicObstructionRect))
                    return false;
            }
            return true;
        }

        // Clips the segment against the rectangle's four edges; touching an edge does not count.
        private static bool SegmentCrossesRect(Vector2 from, Vector2 to, Rectangle rect)
        {
            // Parametric form P(t) = from + t*delta, t in [0,1]. For each edge, q/p is the t where
            // the line crosses it. p < 0 enters that edge's half-plane and p > 0 leaves it.
            // Example: (0,5) to (10,5) against Left 2, Right 4, Top 0, Bottom 10 gives enter =
            // -2/-10 = 0.2 and leave = 4/10 = 0.4, so it crosses.
            var delta = to - from;
            float[] p = { -delta.X, delta.X, -delta.Y, delta.Y };
            float[] q = { from.X - rect.Left, rect.Right - from.X, from.Y - rect.Top, rect.Bottom - from.Y };
            float enter = 0f, leave = 1f;

            for (int i = 0; i < 4; i++)
            {
                // Parallel to this edge: lying outside or exactly on it means no crossing at all.
                // A zero-length segment takes this path for all four edges and counts only when
                // strictly inside.
                if (p[i] == 0)
                {
                    if (q[i] <= 0) return false;
                    continue;
                }

                var t = q[i] / p[i];
                if (p[i] < 0)
                    enter = Math.Max(enter, t);
                else
                    leave = Math.Min(leave, t);
            }
            // Strict, so a segment that only grazes a corner (enter equal to leave) does not
            // count.
            return enter < leave;
        }

        public void AddBody(Body bodyToAdd)
        {
            // Deferred to Update, where the body gets its CollisionProvider, its event handlers
            // and a sector.
            _bodiesToAdd.Add(bodyToAdd);
        }

        public void RemoveBody(Body bodyToRemove)
        {
            // Also deferred. Removal tolerates repeats and bodies never admitted.
            _bodiesToRemove.Add(bodyToRemove);
        }

        /// <summary>
        /// Pending adds are dropped too, so nothing queued before the clear appears afterwards.
        /// </summary>
        public void ClearBodies()
        {
            _bodyTable.Clear();
            _allBodies.Clear();
            _bodiesToAdd.Clear();
            _bodiesToRemove.Clear();
            foreach (var sector in _screenSectorList)
                sector.ClearBodies();
        }

        /// <summary>
        /// Each body tests only bodies in its adjacent sectors. OnIntersection is called on the
        /// scanning body. The partner gets its own call on its turn in the outer loop, if it sees
        /// this body from its side.
        /// </summary>
        void CheckAllBodiesForIntersections()
        {
            foreach (Body body in _allBodies)
            {
                if (!body.CanCollide) continue;
                if (body.IsExpired) continue;

                var rectSector = _bodyTable[body];
                foreach (var adjacentSector in rectSector.AdjacentSectors)
                {
                    foreach (var otherBody in adjacentSector.CollidableBodies)
                    {
                        if (otherBody == body)
                            continue; // never collide with self

                        // We can skip passing w/o collision checks if  they are BOTH stationary, saving
                        // most of the collision checks for walls, since the dynamic sprites move.
                        if (body.Stationary && otherBody.Stationary)
                            continue;

                        // Never collide w/ dead bodies
                        if (otherBody.IsExpired)
                            continue;

                        if (!otherBody.CanCollide) continue;

                        if (body.DynamicObstructionRect.Intersects(otherBody.DynamicObstructionRect))
                        {
                            body.OnIntersection(otherBody);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pass moves the body once per axis by its velocity. It checks only walls around the
        /// sector found before moving. The first resolved clip ends all remaining passes. Zero or
        /// negative iterations do nothing.
        /// </summary>
        public void IterateForClipping(DynamicBody body, int iterations)
        {
            for (var i = iterations; i > 0; i--)
            {
                if (body.IsExpired)
                    return;

                var sector = GetSectorForPosition(body.XScreenPixels, body.YScreenPixels);

                if (body.VelocityX != 0)
                {
                    body.MoveWithVelocity(MovementAxis.Horizontal);
                    foreach (var adjacentSector in sector.AdjacentSectors)
                    {
                        foreach (var otherBody in adjacentSector.AllBodies)
                        {
                            var kinematic = otherBody as KinematicBody;
                            if (kinematic == null) continue;
                            if (!kinematic.Clipper.ClipsDynamics) continue;

                            if (Body.CollidesWithDynamic(body, otherBody))
                            {
                                // If the other body is kinematic, let the dynamic 
                                // clip to its edge
                                if (ResolveClipping(body, kinematic, MovementAxis.Horizontal))
                                    return;
                            }
                        }
                    }
                }
                if (body.VelocityY != 0)
                {
                    body.MoveWithVelocity(MovementAxis.Vertical);
                    foreach (var adjacentSector in sector.AdjacentSectors)
                    {
                        foreach (var otherBody in adjacentSector.AllBodies)
                        {
                            var kinematic = otherBody as KinematicBody;
                            if (kinematic == null) continue;
                            if (!kinematic.Clipper.ClipsDynamics) continue;

                            if (Body.CollidesWithDynamic(body, otherBody))
                            {
                                if (ResolveClipping(body, kinematic, MovementAxis.Vertical))
                                    return;
                            }
                        }
                    }
                }
            }
        }

        public void Blast(KinematicBody exploder)
        {
            var shockwave = new Shockwave();
            // Set by hand because the shockwave skips the AddBody queue, which is where Update
            // assigns it.
            shockwave.CollisionProvider = this;

            // Centre in grid units, using integer division (X 3, Width 2 gives 4). It is then
            // scaled by KinematicObstructionGridSize to pixels for WarpTo.
            var center = exploder.KinematicObstructionRect.X + (exploder.KinematicObstructionRect.Width / 2);
            var middle = exploder.KinematicObstructionRect.Y + (exploder.KinematicObstructionRect.Height / 2);

            var centerx = center * Constants.KinematicObstructionGridSize;
            var centery = middle * Constants.KinematicObstructionGridSize;

            shockwave.WarpTo(centerx, centery);
            // Placed straight into a sector, so TryMove finds it in _bodyTable at once without
            // waiting for an Update.
            SetProperSectorFor(shockwave);
            // Warping back before each direction makes all four pushes start from the exploder,
            // not from where the last push ended.
            shockwave.TryMove(Directions.Right, Constants.ShockwaveVelocity);
            shockwave.WarpTo(centerx, centery);
            shockwave.TryMove(Directions.Up, Constants.ShockwaveVelocity);
            shockwave.WarpTo(centerx, centery);
            shockwave.TryMove(Directions.Left, Constants.ShockwaveVelocity);
            shockwave.WarpTo(centerx, centery);
            shockwave.TryMove(Directions.Down, Constants.ShockwaveVelocity);

            shockwave.Destroy();
        }

        public void PushBodiesRestingOnMe(KinematicBody body, Directions d, int velocity, int acceleration, bool alsoPushDynamics)
        {
            // A gravity body that is airborne only carries riders downward.
            if (body.AffectedByGravity && !body.IsSupported)
            {
                // Support bodies flying through the air need to support
                // already-falling objects
                if (d != Directions.Down) return;
            }

            var rectSector = _bodyTable[body];
            foreach (var adjacentSector in rectSector.AdjacentSectors)
            {
                foreach (var otherBody in adjacentSector.AllBodies)
                {
                    if (otherBody == body)
                        continue; // never collide with self

                    if (!otherBody.AffectedByGravity) continue;

                    var floorState = otherBody.GetSupportedStatus(body);

                    if(floorState == BodySupportStates.SupportedByFallingObject && d == Directions.Down && !otherBody.IsSupported)
                        continue; // falling objects don't support falling objects        

                    if (floorState != BodySupportStates.Unsupported)
                    {
                        var kinematic = otherBody as KinematicBody;
                        // Moving kinematic riders move one grid step only once settled on the axis
                        // of travel and only if a force-0 probe finds nothing in the way.
                        // Stationary kinematics fall through to the nudge branch.
                        if ((kinematic != null) && !kinematic.Stationary)
                        {
                            if ((d == Directions.Up || d == Directions.Down) && !kinematic.ReachedTargetY)
                                continue;
                            if ((d == Directions.Left || d == Directions.Right) && !kinematic.ReachedTargetX)
                                continue;

                            if (GetBlockingKinematic(kinematic, d, 0, velocity, null) == null)
                            {
                                kinematic.MoveToAdjacentGridPosition(null, d, velocity, acceleration, false);
                            }
                        }
                        else if (alsoPushDynamics)
                        {
                            // If the body is rotating counterclockwise, occluding bodies are being pushed
                            // up into position, so we don't have to nudge them up
                            var nudgeDirection = d;
                            if (otherBody.FeetDirection == Directions.Right)
                                nudgeDirection = d.Rotate90Counterclockwise();

                            otherBody.Nudge(nudgeDirection, velocity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bodies without gravity take part only as wall-zoomer DynamicBodies. Direction is worked
        /// out per rider from its FeetDirection, so riders on different sides move differently.
        /// </summary>
        public void PushAndRotateBodiesOnMe(KinematicBody body, RotationDirections rotation, int velocity,
            int acceleration, bool ignoreKinematics)
        {
            if (body.IsExpired) return; // dead bodies push themselves

            Directions d = Directions.None;

            var rectSector = _bodyTable[body];
            foreach (var adjacentSector in rectSector.AdjacentSectors)
            {
                foreach (var otherBody in adjacentSector.AllBodies)
                {
                    if (otherBody == body) continue; // never collide with self

                    if (!otherBody.AffectedByGravity)
                    {
                        if (otherBody is DynamicBody)
                        {
                            if (!((DynamicBody) otherBody).IsWallZoomer)
                                continue;
                        }
                        else continue;
                    }

                    if (otherBody.GetSupportedStatus(body) == BodySupportStates.Unsupported) continue;

                    var kinematic = otherBody as KinematicBody;
                    if ((kinematic != null) && !kinematic.Stationary)
                    {
                        // Kinematic riders are skipped when ignoreKinematics is set, and they also
                        // need gravity.
                        if (ignoreKinematics) continue;
                        if (!otherBody.AffectedByGravity) continue;

                        d = Extensions.GetDirectionFromFeetOrientation(rotation, otherBody.FeetDirection);
                        if ((d == Directions.Up || d == Directions.Down) && !kinematic.ReachedTargetY)
                            continue;
                        if ((d == Directions.Left || d == Directions.Right) && !kinematic.ReachedTargetX)
                            continue;

                        kinematic.TryMove(d, velocity, 0, 300);
                    }
                    else
                    {
                        d = Extensions.GetDirectionFromFeetOrientation(rotation, otherBody.FeetDirection);
                        otherBody.Nudge(d, velocity);
                    }
                }
            }
        }

        public void Update()
        {
            // Move each body an X pixel worth of velocity
            foreach (var body in _allBodies)
            {
                // Start positions are stored before any move. Each axis is then moved, clamped to
                // the room and clipped before the other, so clipping knows which axis made the
                // overlap. Sectors are refreshed after both moves so the intersection pass sees
                // current neighbours.
                body.StorePositionAtStartOfFrame();
            }
            
            foreach (var body in _allBodies)
            {
                body.MoveWithVelocity(MovementAxis.Horizontal);
                body.CheckWithinRoomBounds(MovementAxis.Horizontal, ScreenXMax);
            }
            ResolveAllClipping(MovementAxis.Horizontal);
            foreach (var body in _allBodies)
            {
                body.MoveWithVelocity(MovementAxis.Vertical);
                body.CheckWithinRoomBounds(MovementAxis.Vertical, ScreenYMax);
            }
            ResolveAllClipping(MovementAxis.Vertical);

            ReassignBodiesToProperSectors();

            CheckAllBodiesForIntersections();

            // New bodies join after movement, so they do not move in the frame they are admitted.
            foreach (var body in _bodiesToAdd)
            {
                body.CollisionProvider = this;
                if (body is KinematicBody kinematicBody && kinematicBody.CarriesOtherKinematicsOnMove)
                {
                    kinematicBody.GridPositionChanged += kinematicBody_GridPositionChanged;
                }

                if (body is DynamicBody dynamicBody)
                {
                    dynamicBody.AfterClip += DynamicBody_AfterClip;
                }

                _allBodies.Add(body);

                SetProperSectorFor(body);
            }
            _bodiesToAdd.Clear();

            // Expiry is collected after admission, so a body added already expired is dropped in
            // the same Update. Adds run before removals, so a body queued for both ends up
            // removed.
            foreach (var body in _allBodies)
            {
                if(body.IsExpired)
                    _bodiesToRemove.Add(body);
            }

            foreach (var body in _bodiesToRemove)
            {
                // TryGetValue leaves sector null for a body with no entry, which makes repeated
                // removals harmless.
                _bodyTable.TryGetValue(body, out var sector);
                _bodyTable.Remove(body);
                _allBodies.Remove(body);
                sector?.RemoveBody(body);
            }
            _bodiesToRemove.Clear();


            foreach (var body in _allBodies)
            {
                var dynamic = body as DynamicBody;
                var doSupportCheck = false;

                // If we are a crawler, we need to find supports no matter what
                if ((dynamic != null) && (dynamic.CrawlAroundEdges))
                {
                   doSupportCheck = true; 
                }

                // Otherwise skip support checks for bodies with no gravity/supporting bodies or modes
                // that skip a support check explicitly
                if(body.AffectedByGravity && !body.CannotBeSupported)
                {
                    doSupportCheck = true;
                }

                // Only DynamicBody has a support check; qualifying kinematics go straight to
                // Update.
                if (doSupportCheck)
                {
                    if (dynamic != null)
                    {
                        dynamic.CheckSupportingBodyStatus();
                        if (!dynamic.IsSupported)
                            dynamic.TryFindNewSupportingBody(true);
                    }
                }
                // Runs for every body, supported or not, after its support check.
                body.Update();
            }
        }

        private void ResolveAllClipping(MovementAxis axis)
        {
            // Find all bodies adjacent to this body and check for clipping. Note that we 
            // don't work on expired bodies, but we do still check for clipping on moving
            // bodies that are stationary because the walls may have moved over them.
            foreach (var body in _allBodies)
            {
                // Only DynamicBody instances are clipped; kinematic ones act as walls.
                if(body.IsExpired) continue;

                var dynamic = body as DynamicBody;
                if (dynamic == null) continue;

                var clipped = CheckBodyForClipping(dynamic, axis);
                // Refreshing the cached rect lets the next axis and later checks see the corrected
                // position.
                if (clipped)
                    dynamic.CacheDynamicObstructionRect();
            }
        }


        /// <summary>
        /// Checks a particular body for clipping against the kinematic bodies
        /// in the adjacent sectors.
        /// </summary>
        /// <param name="dynamicBody">Body to check.</param>
        /// <param name="axis"></param>
        /// <returns></returns>
        bool CheckBodyForClipping(DynamicBody dynamicBody,MovementAxis axis)
        {
            if (dynamicBody == null)
                return false;

            // Creatures that walked underground can exist purely in a non-collidable state
            // while still being able to bump into walls, so we can specifically check for creature 
            // walls in this case.
            if (!dynamicBody.ClippingEnabled)
                return false;

            var clipped = false;

            var rectSector = _bodyTable[dynamicBody];

            // Only pieces in adjacent sectors need to be checked. 
            foreach (var adjacentSector in rectSector.AdjacentSectors)
            {
                foreach (var wall in adjacentSector.KinematicBodies)
                {
                    if (!wall.Clipper.ClipsDynamics) continue;
                    // A wall zoomer ignores the wall it is riding.
                    if (dynamicBody.IsWallZoomer && dynamicBody.SupportingBody == wall) continue;

                    var bodyRect = dynamicBody.DynamicObstructionRect;
                    var pieceRect = wall.DynamicObstructionRect;

                    // Figure out how much the two bodies moved in relation to each other and determine 
                    // which edge we should be using as the clipping edge.
                    var relativeMovement = dynamicBody.MovementSinceLastFrame - wall.MovementSinceLastFrame;
                    var clippingEdge = Directions.None;
                    var intersects = false;

                    if (axis == MovementAxis.Vertical)
                    {
                        // Check each side of the wall for partial intersections
                        if ((bodyRect.Left < pieceRect.Right) && (bodyRect.Right > pieceRect.Left))
                        {
                            // Bottom edge strictly inside the wall gives Down; failing that, top
                            // edge strictly inside gives Up. Edges that only touch, or a body
                            // overhanging the wall at both ends, give no intersection.
                            if ((bodyRect.Bottom > pieceRect.Top) && (bodyRect.Bottom < pieceRect.Bottom))
                            {
                                intersects = true;
                                if (relativeMovement.X < 0) // body is moving left; no clip with right of piece
                                {
                                    // Left edge is moved back by the relative movement to where it
                                    // stood before. The vertical clip applies only if the body
                                    // already overlapped the wall then. Example: wall Right 100,
                                    // body Left 98 after moving by -4. It was at 102, so the
                                    // overlap came sideways and no vertical edge is chosen.
                                    if ((bodyRect.Left - relativeMovement.X) < pieceRect.Right)
                                        clippingEdge = Directions.Down;
                                }
                                else if ((bodyRect.Right + relativeMovement.X) > pieceRect.Left)
                                {
                                    clippingEdge = Directions.Down;
                                }
                            }
                            else if ((bodyRect.Top < pieceRect.Bottom) && (bodyRect.Top > pieceRect.Top))
                            {
                                intersects = true;
                                if (relativeMovement.X < 0) // body is moving left; no clip with right of piece
                                {
                                    if ((bodyRect.Left - relativeMovement.X) < pieceRect.Right)
                                        clippingEdge = Directions.Up;
                                }
                                else if ((bodyRect.Right + relativeMovement.X) > pieceRect.Left)
                                {
                                    clippingEdge = Directions.Up;
                                }
                            }
                        }
                    }
                    else
                    {
                        if ((bodyRect.Top < pieceRect.Bottom) && (bodyRect.Bottom > pieceRect.Top))
                        {
                            // Right edge strictly inside the wall gives Right, else left edge
                            // strictly inside gives Left. A body spanning the whole wall width
                            // matches neither.
                            if ((bodyRect.Right > pieceRect.Left) && (bodyRect.Right < pieceRect.Right))
                            {
                                intersects = true;
                                clippingEdge = Directions.Right;
                            }
                            else if ((bodyRect.Left < pieceRect.Right) && (bodyRect.Left > pieceRect.Left))
                            {
                                intersects = true;
                                clippingEdge = Directions.Left;
                            }
                        }
                    }

                    if (intersects)
                    {
                        // Check to see if the body should clip to the edge that the 
                        // relative movement between the two bodies suggests.
                        if (dynamicBody.IsUsingOrientationCollisionMode)
                        {
                            int diff;
                            var orientation = Body.GetOrientationWith(dynamicBody, wall, out diff, axis);
                            // Orientation mode ignores the movement-based edge and clips only when
                            // GetOrientationWith reports a diff under 16.
                            if ((orientation != Directions.None) && (diff < 16))
                            {
                                dynamicBody.ClipToEdge(wall, orientation);
                                clipped = true;
                            }
                        }
                        else if (clippingEdge != Directions.None)
                        {
                            dynamicBody.ClipToEdge(wall, clippingEdge);
                            clipped = true;
                        }
                    }
                }
            }
            // True if any wall clipped the body.
            return clipped;
        }

        public static bool ResolveClipping(DynamicBody dynamicBody, KinematicBody kinematicBody, MovementAxis axis)
        {
            if (!kinematicBody.Clipper.ClipsDynamics) return false; // not clippable 

            // Determine which edge, based on the orientation of the body, 
            // we should clip down to if the body is clipping the wall.
            // We check for both orientation and movement because a body
            // walking across a floor should clip upwards, but the orientation
            // is Up only because he is in touching the floor.

            /*
             * We can hit cracks in wall seams--particularly the patterned tileset--
             * if we are walking left and right and aren't checking orientation, 
             * because when the bounding
             * boxes of the seam interlap, the X movement chooses the correct clip.
             * This doesn't work in situations like our player walking midair,
             * because we want him to be held up when touching the top of a block,
             * but since the body is supported by the floor and the top of the floor
             * is never crossed, it won't be occluded. Thus the body starts defaulting
             * to orientation when supported by a floor it will "clip through" the 
             * side of the wall if you apply force in either way (since the wall is never
             * clipped or checked in this situation).
             */
            var orientation = Body.GetOrientationWith(dynamicBody, kinematicBody, out _, axis);

            var clippingEdge = Body.GetClippingEdgeByRelativeMovement(dynamicBody, kinematicBody, axis);

            var t = Directions.None; // target edge

            // Priority: both methods agree, then orientation alone, then relative movement alone.
            // None from both means no clip.
            if (clippingEdge == orientation)
            {
                t = clippingEdge;
            }
            else if (orientation != Directions.None)
            {
                t = orientation;
            }
            else
            {
                t = clippingEdge;
            }

            if (t != Directions.None)
            {
                dynamicBody.ClipToEdge(kinematicBody, t);
                return true;
            }

            return false;
        }

        void kinematicBody_GridPositionChanged(KinematicBody movedBody, Directions moveDirection, int velocity, int acceleration, bool wasPushed)
        {
            // Only kinematics with CarriesOtherKinematicsOnMove are subscribed. A zero velocity is
            // rejected outright, and riders that are dynamics are not nudged from here.
            if (velocity == 0) throw new InvalidOperationException();

            PushBodiesRestingOnMe(movedBody, moveDirection, velocity, acceleration, false);
        }

        void DynamicBody_AfterClip(Body body, KinematicBody wall, Directions bumpDirection)
        {
            body.OnClip(wall, bumpDirection);
        }

        /// <summary>
        /// Short-lived body used by Blast. It clips kinematics only and pushes with the same force
        /// in every direction.
        /// </summary>
        private class Shockwave : KinematicBody
        {
            public Shockwave()
                : base(false, true, ClippingModes.ClipsKinematicsOnly)
            {
                ForceCompass.SetAllForces(Constants.ShockwavePushForce);
                Name = "Shockwave";
            }
        }

        public override string ToString()
        {
            // Count excludes bodies still queued for adding.
            return "CollisionService [Bodies: " + _allBodies.Count + "]";
        }
    }
}
