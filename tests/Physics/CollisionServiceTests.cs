/*
 * Drives the collision service as a room does, in a space of 23 x 14 tiles of 16 pixels: bodies
 * are added and warped to pixel positions, then Update runs once per simulated frame. Helpers add
 * 8 x 8 kinematic walls that clip every body type, a floor made of such walls one tile apart, and
 * 8 x 8 bodies under gravity; each test builds a scene, runs frames and checks positions,
 * velocities, supports or events. xUnit makes a new instance for each test, so every test starts
 * with an empty service.
 */
using TelraNix.Bastille;
using TelraNix.Bastille.Physics;
using Xunit;

namespace TelraNix.Bastille.Tests.Physics
{
    /// <summary>
    /// The physics rules the game rests on, through the collision service as a room drives it:
    /// bodies are added, then the service is updated once per frame.
    /// </summary>
    public class CollisionServiceTests
    {
        // A room of 23 x 14 tiles of 16 pixels, as RoomInstance sizes it.
        private readonly CollisionService _room = new CollisionService(23 * 16, 14 * 16);

        private KinematicBody AddWall(int x, int y)
        {
            var wall = new KinematicBody(true, true, ClippingModes.ClipsAllBodyTypes);
            wall.SetDimensions(8, 8);
            wall.WarpTo(x, y);
            _room.AddBody(wall);
            return wall;
        }

        private void AddFloor(int y)
        {
            // One wall per tile column from x = 8 in steps of 16, giving 23 walls with the last at
            // 360, inside the room's 368 pixels.
            for (int x = 8; x < 23 * 16; x += 16)
                AddWall(x, y);
        }

        private T Add<T>(T body, int x, int y) where T : Body
        {
            body.AffectedByGravity = true;
            body.SetDimensions(8, 8);
            body.WarpTo(x, y);
            _room.AddBody(body);
            return body;
        }

        private void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
                _room.Update();
        }

        [Fact]
        public void DynamicBodyFallsAndLandsOnKinematicFloor()
        {
            // After 120 frames the body must rest at y 200, 16 pixels above the floor walls' y,
            // with no vertical speed left.
            AddFloor(216);
            var goat = Add(new DynamicBody(false, true), 100, 100);

            RunFrames(120);

            Assert.True(goat.IsSupported);
            Assert.Equal(200, goat.YScreenPixels);
            Assert.Equal(0, goat.VelocityY);
        }

        [Fact]
        public void PushedBlockMovesOneGridCellAndStopsAtWall()
        {
            AddFloor(216);
            AddWall(200, 200);
            var block = Add(new KinematicBody(false, true, ClippingModes.ClipsAllBodyTypes), 176, 200);
            // Two frames let the service take in the block on its floor before it is pushed.
            RunFrames(2);

            // One push moves the block 8 pixels, from 176 to 184, and reaches its target within 20
            // frames; a second push toward the wall at 200 is refused and x stays 184.
            Assert.True(block.TryMove(Directions.Right, 256));
            RunFrames(20);
            Assert.Equal(184, block.XScreenPixels);
            Assert.True(block.ReachedTarget);

            Assert.False(block.TryMove(Directions.Right, 256));
            RunFrames(20);
            Assert.Equal(184, block.XScreenPixels);
        }

        [Fact]
        public void BlockPushedOntoAnotherSupportHearsOnlyItsNewSupport()
        {
            AddFloor(216);
            var oldFloor = AddWall(104, 200);
            AddWall(120, 200);
            var oldSupport = Add(new KinematicBody(false, true, ClippingModes.ClipsAllBodyTypes), 104, 184);
            var newSupport = Add(new KinematicBody(false, true, ClippingModes.ClipsAllBodyTypes), 120, 184);
            // The block stands on oldSupport, which stands on oldFloor; newSupport stands one
            // column right on its own wall.
            var block = Add(new KinematicBody(false, true, ClippingModes.ClipsAllBodyTypes), 104, 168);
            RunFrames(5);
            Assert.Same(oldSupport, block.SupportingBody);

            // Two pushes of 8 pixels each take the block from 104 to 120, onto newSupport.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(block.TryMove(Directions.Right, 256));
                RunFrames(20);
            }
            Assert.Same(newSupport, block.SupportingBody);

            // When oldFloor goes, oldSupport drops from 184 to the floor, resting at 200; the
            // block, now on newSupport, must raise no Landed event for that fall.
            int landings = 0;
            block.Landed += (sender, e) => landings++;
            oldFloor.Destroy();
            RunFrames(40);

            Assert.Equal(200, oldSupport.YScreenPixels);
            Assert.Equal(0, landings);
        }

        [Fact]
        public void KinematicBodyIsBlockedByOtherKinematicsOnly()
        {
            // Alone the block is not blocked; once a kinematic wall is added at the same position
            // and a frame runs, it is.
            var block = Add(new KinematicBody(false, true, ClippingModes.ClipsAllBodyTypes), 104, 104);
            RunFrames(1);
            Assert.False(_room.IsBlockedByKinematic(block));

            AddWall(104, 104);
            RunFrames(1);
            Assert.True(_room.IsBlockedByKinematic(block));
        }

        [Fact]
        public void NegativeMinimumVelocityIsAMinimumTheOtherWay()
        {
            var goat = Add(new DynamicBody(false, true), 100, 100);

            // A negative minimum turns the direction round: Left with -300 gives VelocityX +300,
            // and Up with -200 gives VelocityY +200, both set at once without an update.
            goat.SetMinimumVelocity(Directions.Left, -300);
            Assert.Equal(300, goat.VelocityX);
            goat.SetMinimumVelocity(Directions.Up, -200);
            Assert.Equal(200, goat.VelocityY);
        }

        [Fact]
        public void DynamicBodyIsStoppedByWall()
        {
            AddFloor(216);
            var wall = AddWall(232, 200);
            var goat = Add(new DynamicBody(false, true), 150, 200);
            RunFrames(2);

            // The horizontal speed is set again each frame, since a collision may change it, while
            // the vertical speed is passed back so gravity keeps acting; the body must end flush,
            // its right edge on the wall's left edge.
            for (int i = 0; i < 60; i++)
            {
                goat.SetVelocityVector(512, goat.VelocityY);
                _room.Update();
            }

            Assert.Equal(wall.DynamicObstructionRect.Left, goat.DynamicObstructionRect.Right);
        }

        [Fact]
        public void BodyLeavingTheRoomRaisesLeavingRoom()
        {
            var goat = Add(new DynamicBody(false, true), 100, 100);
            goat.AffectedByGravity = false;
            RoomBoundsState lastState = RoomBoundsState.WithinRoom;
            Directions leaveDirection = Directions.None;
            // The handler keeps only the latest event's state and direction.
            goat.LeavingRoom += (body, state, direction) => { lastState = state; leaveDirection = direction; };
            RunFrames(1);

            // Moving left from x 100 at -1024, the body has started crossing the left edge after
            // 24 frames and is wholly outside after 10 more.
            goat.SetVelocityVector(-1024, 0);
            RunFrames(24);
            Assert.Equal(RoomBoundsState.PartiallyLeavingRoom, lastState);
            Assert.Equal(Directions.Left, leaveDirection);

            RunFrames(10);
            Assert.Equal(RoomBoundsState.CompletelyLeftRoom, lastState);
        }

        [Fact]
        public void LineOfSightIsBlockedByWallOnly()
        {
            AddFloor(216);
            var reaper = Add(new DynamicBody(false, true), 40, 200);
            var goat = Add(new DynamicBody(false, true), 300, 200);
            RunFrames(2);

            // The two bodies stand on the floor at x 40 and 300; the floor walls below them do not
            // cut the line, but a wall at 168 between them does, seen from either side.
            Assert.True(_room.LineOfSightBetweenBodies(reaper, goat));

            AddWall(168, 200);
            RunFrames(1);
            Assert.False(_room.LineOfSightBetweenBodies(reaper, goat));
            Assert.False(_room.LineOfSightBetweenBodies(goat, reaper));
        }
    }
}
