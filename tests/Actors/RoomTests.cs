/*
 * Builds small rooms and checks how their actors behave while the game runs frame by frame. Every
 * test goes through the same steps: it makes an enclosed RoomDef, places things on it, and calls
 * Load. Load builds a RoomInstance and a goat on the game's thread, and installs an EveryFrame
 * hook that reads the goat's input and then updates the room. The test then holds keys, waits
 * frames and reads actor state back through the GameSession's Do. Dispose clears the hook so the
 * next test in the shared "Game" collection starts with nothing running.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.Actors.Gadgets;
using TelraNix.Bastille.Actors.Kinematics;
using TelraNix.Bastille.Editor;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Tests.Helpers;
using Xunit;

namespace TelraNix.Bastille.Tests.Actors
{
    /// <summary>
    /// Rooms built from things and run frame by frame through RoomInstance, the goat driven by
    /// the player's controller as the action scene drives it.
    /// </summary>
    [Collection("Game")]
    public class RoomTests : IDisposable
    {
        /// <summary>
        /// This session is shared across the collection. All reads and writes of game objects go
        /// through its Do, so they run on the game's thread.
        /// </summary>
        private readonly GameSession _game;
        /// <summary>
        /// _room and _goat are null until Load runs; every test calls Load before it reads them.
        /// </summary>
        private RoomInstance _room;
        private Goat _goat;

        public RoomTests(GameSession game)
        {
            _game = game;
        }

        /// <summary>
        /// The start position is in tiles, on row 12. The tests treat row 13 as the floor: a goat
        /// standing on it has YScreenPixels 13*16-6 = 202.
        /// </summary>
        private static RoomDef Room(int goatX)
        {
            var room = RoomDef.BuildEnclosedRoom();
            room.StartPosition = new Point(goatX, 12);
            return room;
        }

        private static void Put(RoomDef room, ThingDef thing, int x, int y)
        {
            room.SetThing(RoomLayers.Main, thing, x, y);
        }

        private void Load(RoomDef roomDef)
        {
            _game.Do(() =>
            {
                _room = new RoomInstance(_game.Game, Constants.RoomWidthInTiles, Constants.RoomHeightInTiles);
                var world = new WorldDef();
                // The room is the only room of a fresh world, in region Intro at index 0, and the
                // GameState is built over that world.
                world.AddRoom(roomDef, RegionTypes.Intro, 0);
                _room.LoadFromDefinition(roomDef, new GameState(world, -1));
                _goat = new Goat();
                _goat.MyController = BastilleGame.PlayerOneController;
                _room.AddActor(_goat.ScarabLink);
                // Converts a tile to pixels as tile*16+8 plus a 1,2 offset. For example, start
                // (5,8) gives (89,138).
                _goat.WarpToScreenPosition(roomDef.StartPosition.X * 16 + 8 + 1, roomDef.StartPosition.Y * 16 + 8 + 2);
                _room.AddActor(_goat);
                // This replaces any earlier hook. Input is read before Update, so a key held this
                // frame moves the goat in this frame's step. Once the goat has expired it stops
                // reading input, but the room keeps updating.
                _game.EveryFrame = () =>
                {
                    if (!_goat.IsExpired)
                        _goat.HandleInput();
                    _room.Update(new GameTime());
                };
            });
            // The room runs 30 frames so it can settle before the test acts.
            Run(30);
        }

        public void Dispose()
        {
            _game.Do(() => _game.EveryFrame = null);
        }

        /// <summary>
        /// The room runs a frame every game frame, the goat reading its controller first.
        /// </summary>
        private void Run(int frames)
        {
            _game.WaitFrames(frames);
        }

        private void Hold(string key, int frames)
        {
            _game.KeyDown(key);
            Run(frames);
            _game.KeyUp(key);
        }

        private T Get<T>(Func<T> read)
        {
            return _game.Do(read);
        }

        /// <summary>
        /// The room's actors of a kind (read on the game's thread).
        /// </summary>
        private TActor[] FindAll<TActor>() where TActor : Actor
        {
            // Reads the private Actors list by reflection. If that field is renamed, GetField
            // returns null and this throws. ToArray runs inside Do, so the list is copied on the
            // game thread and not while it is changing.
            return _game.Do(() => ((System.Collections.Generic.List<Actor>)typeof(RoomInstance)
                .GetField("Actors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_room)).OfType<TActor>().ToArray());
        }

        private TActor Find<TActor>() where TActor : Actor
        {
            // Returns null when the room has none of that kind.
            return FindAll<TActor>().FirstOrDefault();
        }

        [Fact]
        public void GoatLandsWalksAndJumps()
        {
            var room = Room(5);
            // Starting on row 8 makes the goat fall four rows; the 60 frames give it time to land
            // on the floor at 202.
            room.StartPosition = new Point(5, 8);
            Load(room);
            Run(60);
            Assert.True(Get(() => _goat.DynamicBody.IsSupported));
            Assert.Equal(13 * 16 - 6, Get(() => _goat.Body.YScreenPixels));

            int x = Get(() => _goat.Body.XScreenPixels);
            Hold("Right", 40);
            Assert.True(Get(() => _goat.Body.XScreenPixels) > x + 20);

            _game.KeyDown("z");
            Run(12);
            // After 12 frames with z held, the goat must be more than a tile above the floor, that
            // is, its Y must be below 186.
            Assert.True(Get(() => _goat.Body.YScreenPixels) < 13 * 16 - 6 - 16);
            _game.KeyUp("z");
            Run(90);
            Assert.Equal(13 * 16 - 6, Get(() => _goat.Body.YScreenPixels));
        }

        [Fact]
        public void DashedIceBlockMovesACellAndStopsAtAWall()
        {
            var room = Room(4);
            // The goat starts at 4, the block at 6 and the wall at 8. A dash with x pushes the
            // block into cell 7, whose centre is 7*16+8 = 120, where the wall stops it.
            Put(room, new ThingDef(ThingTypes.IceBlock), 6, 12);
            Put(room, new ThingDef(ThingTypes.Wall), 8, 12);
            Load(room);
            var block = Find<IceBlock>();

            Hold("Right", 25);
            _game.Press("x");
            Run(60);

            Assert.Equal(7 * 16 + 8, Get(() => block.Body.XScreenPixels));
        }

        [Fact]
        public void FloorSwitchPowersTheGadgetsOfItsGroupOnly()
        {
            var room = Room(2);
            Put(room, new ThingDef(ThingTypes.FloorSwitch) { GroupID = 1 }, 5, 12);
            // Both blocks face Up, one in group 1 and one in group 2. The indexes below assume
            // FindAll returns them in placement order, so index 0 is the group-1 block at column
            // 12. Only that block rises, by one tile (16 pixels).
            Put(room, new ThingDef(ThingTypes.MovingBlock, Directions.Up) { GroupID = 1 }, 12, 8);
            Put(room, new ThingDef(ThingTypes.MovingBlock, Directions.Up) { GroupID = 2 }, 16, 8);
            Load(room);
            var blocks = FindAll<GearBlock>();
            int[] startY = blocks.Select(b => Get(() => b.Body.YScreenPixels)).ToArray();

            Hold("Right", 40);
            Run(60);

            Assert.Equal(startY[0] - 16, Get(() => blocks[0].Body.YScreenPixels));
            Assert.Equal(startY[1], Get(() => blocks[1].Body.YScreenPixels));
        }

        [Fact]
        public void UnpoweredElevatorRidesBackAlongItsRailAndStopsAtItsEnd()
        {
            var room = Room(14);
            // The rail runs from cell 3 to cell 8 on row 5, on the Backdrop layer, so it does not
            // block the Main layer. No switch powers group 1.
            for (int x = 3; x <= 8; x++)
                room.SetThing(RoomLayers.Backdrop, new ThingDef(ThingTypes.StraightRail, Directions.EastWest), x, 5);
            Put(room, new ThingDef(ThingTypes.Elevator, Directions.Right) { GroupID = 1 }, 6, 5);
            Load(room);
            var elevator = Find<StoppingElevator>();

            Run(240);

            // the rail's last cell, half of which the elevator reaches
            Assert.Equal(3 * 16, Get(() => elevator.Body.XScreenPixels));
            Assert.Equal(5 * 16 + 8, Get(() => elevator.Body.YScreenPixels));
        }

        [Fact]
        public void CollectingTheKeyOpensTheRoomExit()
        {
            var room = Room(2);
            Put(room, new ThingDef(ThingTypes.PickupGem), 6, 12);
            Put(room, new ThingDef(ThingTypes.RoomExit), 12, 12);
            Load(room);
            var exit = Find<RoomExit>();
            Assert.Equal(DoorStates.Closed, Get(() => exit.CurrentState));

            // Walking right for 90 frames takes the goat from column 2 past cell 6; the next 150
            // frames give the exit time to open.
            Hold("Right", 90);
            Run(150);

            Assert.Null(Find<PickupKey>());
            Assert.Equal(DoorStates.Open, Get(() => exit.CurrentState));
        }

        [Fact]
        public void SawKillsTheGoat()
        {
            var room = Room(4);
            // The saw is at 9 and the goat at 4, with no input. Within 120 frames the goat must
            // have expired.
            Put(room, new ThingDef(ThingTypes.BuzzSaw) { ActiveRotation = RotationDirections.Counterclockwise }, 9, 12);
            Load(room);

            Run(120);

            Assert.True(Get(() => _goat.IsExpired));
        }

        [Fact]
        public void HatTeleportSwapsTheGoatAndTheMouse()
        {
            var room = Room(12);
            // The item sits on the goat's start cell, so the goat picks it up while it settles.
            Put(room, new ThingDef(ThingTypes.TeleportationItem), 12, 12);
            Load(room);
            Run(20);
            Assert.True(Get(() => _goat.ScarabLink.CanTeleport));

            _game.KeyDown("Down");
            _game.Press("c");
            _game.KeyUp("Down");
            Run(5);
            // The goat walks left for 90 frames so that it ends more than 40 pixels from the
            // mouse. After v, each of the two must be within 12 pixels of where the other stood.
            _game.KeyDown("Left");
            Run(90);
            _game.KeyUp("Left");
            int goatX = Get(() => _goat.Body.XScreenPixels);
            int mouseX = Get(() => _goat.ScarabLink.Mouse.Body.XScreenPixels);
            Assert.True(Math.Abs(goatX - mouseX) > 40);

            _game.Press("v");
            Run(60);

            Assert.True(Math.Abs(Get(() => _goat.Body.XScreenPixels) - mouseX) < 12);
            Assert.True(Math.Abs(Get(() => _goat.ScarabLink.Mouse.Body.XScreenPixels) - goatX) < 12);
        }

        [Fact]
        public void MouseLetsGoOfAWallThatIsGone()
        {
            var room = Room(12);
            // The wall column at x 6 covers rows 6 to 12. Filtering by StartingGridPosition.X == 6
            // later picks out this column and leaves the enclosure's walls.
            for (int y = 6; y <= 12; y++)
                Put(room, new ThingDef(ThingTypes.Wall), 6, y);
            Load(room);
            Hold("Left", 4);
            _game.Press("c");
            var mouse = Get(() => _goat.ScarabLink.Mouse);
            // Waits up to 200 frames until the mouse's feet point Left and its Y is below 160.
            _game.WaitUntil(() => mouse.DynamicBody.FeetDirection == Directions.Left && mouse.Body.YScreenPixels < 160, 200, "the mouse up the wall");

            var column = FindAll<Wall>().Where(wall => wall.StartingGridPosition.X == 6).ToArray();
            _game.Do(() =>
            {
                foreach (var wall in column)
                    wall.Destroy();
            });
            Run(60);

            Assert.Equal(Directions.Down, Get(() => mouse.DynamicBody.FeetDirection));
            // With the wall gone, the mouse must fall with its feet Down to the floor at 13*16-3 =
            // 205.
            Assert.Equal(13 * 16 - 3, Get(() => mouse.Body.YScreenPixels));
        }

        [Fact]
        public void EveryThingOfThePaletteBecomesAnActor()
        {
            // Takes the editor palette from a new ThingSelector's private grid. Every entry except
            // Emptiness and EmptyRail must create an actor at grid (3,4). BouncingElevator is
            // checked on top of the palette.
            var palette = (ThingDef[,])typeof(ThingSelector).GetField("_thingDefGrid", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(_game.Do(() => new ThingSelector()));

            foreach (var thing in palette)
            {
                if (thing.ThingType == ThingTypes.Emptiness || thing.ThingType == ThingTypes.EmptyRail)
                    continue;
                var actor = _game.Do(() => thing.CreateActor(3, 4));
                Assert.True(actor != null, thing.ThingType + " has no actor");
                Assert.Equal(new Point(3, 4), actor.StartingGridPosition);
            }
            Assert.NotNull(_game.Do(() => new ThingDef(ThingTypes.BouncingElevator).CreateActor(3, 4)));
        }
    }
}
