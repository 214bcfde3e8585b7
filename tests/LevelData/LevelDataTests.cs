/*
 * Checks that level data survives its round trips: a world built in memory is saved to a temporary
 * file and loaded back, a room is turned into a room code and back, region lookups are probed at
 * and past their ends, and a game state is saved and reloaded against a small world. A shared room
 * builder and a cell-by-cell comparer serve the world and room-code tests, so every property the
 * builder sets is checked after each trip. The two tests that write files delete them in finally
 * blocks, so a failed assert leaves no file behind.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.LevelData;
using Xunit;

namespace TelraNix.Bastille.Tests.LevelData
{
    /// <summary>
    /// Worlds, rooms and things as the game and the editor keep them: the world file, room codes,
    /// the rooms of a region, and the game state's save file.
    /// </summary>
    public class LevelDataTests
    {
        /// <summary>
        /// Sets a start, tileset and song that differ from the enclosed room's, and places things
        /// on two layers: an elevator with a group, direction, speed, switch mode and style at (9,
        /// 12), a north-south rail behind it on the backdrop at (9, 11), and an exit at (20, 12).
        /// </summary>
        private static RoomDef BuildRoom()
        {
            var room = RoomDef.BuildEnclosedRoom();
            room.StartPosition = new Point(2, 12);
            room.DefaultTileset = TileSets.FrostCavern;
            room.DefaultSong = Songs.Machinery;

            var elevator = new ThingDef(ThingTypes.Elevator);
            elevator.GroupID = 3;
            elevator.Direction = Directions.Up;
            elevator.MoveSpeed = MoveSpeeds.Fast;
            elevator.ToggleSwitchMode();
            elevator.StyleIndex = 2;
            room.SetThing(RoomLayers.Main, elevator, 9, 12);
            room.SetThing(RoomLayers.Backdrop, new ThingDef(ThingTypes.StraightRail, Directions.NorthSouth), 9, 11);
            room.SetThing(RoomLayers.Main, new ThingDef(ThingTypes.RoomExit), 20, 12);
            return room;
        }

        /// <summary>
        /// Goes over every layer and every cell of the RoomWidthInTiles by RoomHeightInTiles grid;
        /// GetThing must give a thing even for empty cells, or the property reads here would throw.
        /// </summary>
        private static void AssertSameRoom(RoomDef expected, RoomDef actual)
        {
            Assert.Equal(expected.StartPosition, actual.StartPosition);
            Assert.Equal(expected.DefaultTileset, actual.DefaultTileset);
            Assert.Equal(expected.DefaultSong, actual.DefaultSong);
            foreach (RoomLayers layer in Enum.GetValues(typeof(RoomLayers)))
                for (int x = 0; x < Constants.RoomWidthInTiles; x++)
                    for (int y = 0; y < Constants.RoomHeightInTiles; y++)
                    {
                        var a = expected.GetThing(layer, x, y);
                        var b = actual.GetThing(layer, x, y);
                        Assert.Equal(a.ThingType, b.ThingType);
                        Assert.Equal(a.Direction, b.Direction);
                        Assert.Equal(a.GroupID, b.GroupID);
                        Assert.Equal(a.MoveSpeed, b.MoveSpeed);
                        Assert.Equal(a.SwitchMode, b.SwitchMode);
                        Assert.Equal(a.StyleIndex, b.StyleIndex);
                    }
        }

        [Fact]
        public void WorldSavedAndLoadedKeepsRegionsRoomsThingsAndProperties()
        {
            var world = WorldDef.CreateNewUserWorld();
            world.Title = "Test World";
            var room = BuildRoom();
            // Both rooms go to position 0 of Stage3, so the second insertion puts itself ahead of
            // the first; the region order checked after loading is therefore second, then first.
            int first = world.AddRoom(room, RegionTypes.Stage3, 0);
            int second = world.AddRoom(RoomDef.BuildEnclosedRoom(), RegionTypes.Stage3, 0);
            var stage = world.GetRegion(RegionTypes.Stage3);
            stage.Name = "Frozen";
            stage.TileSet = TileSets.FrostCavern;
            stage.SongID = (int)Songs.SecretGears;
            world.SetStoryText(7, "Beware the saws.");

            // A fresh GUID name in the temp folder keeps runs from sharing a file; the world
            // suffix is added so the name looks like any other world file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Constants.WorldFilenameSuffix);
            try
            {
                world.Save(path);
                var loaded = WorldDef.Load(path);

                Assert.Equal("Test World", loaded.Title);
                // A world made for a user must come back as a non-system world, and a world loaded
                // from a path knows its filename.
                Assert.False(loaded.IsSystemWorld);
                Assert.True(loaded.HasFilename);
                var loadedStage = loaded.GetRegion(RegionTypes.Stage3);
                Assert.Equal("Frozen", loadedStage.Name);
                Assert.Equal(TileSets.FrostCavern, loadedStage.TileSet);
                Assert.Equal((int)Songs.SecretGears, loadedStage.SongID);
                Assert.Equal(new[] { second, first }, new[] { loadedStage.GetRoomAt(0), loadedStage.GetRoomAt(1) });
                Assert.Equal(2, loaded.TotalRoomsInWorld);
                // Only the first room is compared cell by cell; the second is a plain enclosed
                // room and is counted through TotalRoomsInWorld.
                AssertSameRoom(room, loaded.GetRoom(first));
                Assert.Equal("Beware the saws.", loaded.GetStoryText(7));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RoomCodeGivesTheSameRoomBackAndMalformedCodesAreRefused()
        {
            var room = BuildRoom();
            string code = room.ToBase64();

            AssertSameRoom(room, RoomDef.FromBase64(code));

            // The code is plain Base64, so the malformed cases are made from its decoded bytes:
            // the first byte incremented, the eighth byte set to 40, and the bytes cut short by
            // three.
            byte[] bytes = Convert.FromBase64String(code);
            var wrongVersion = (byte[])bytes.Clone();
            wrongVersion[0]++;
            var outsideTheRoom = (byte[])bytes.Clone();
            outsideTheRoom[7] = 40;
            // Each of the five inputs must be refused with FormatException: text that is not
            // Base64 at all, the shortened code, the two altered codes, and the valid code
            // followed by four more Base64 characters, which decode to three extra zero bytes
            // after a complete room.
            Assert.Throws<FormatException>(() => RoomDef.FromBase64("not a room code!"));
            Assert.Throws<FormatException>(() => RoomDef.FromBase64(Convert.ToBase64String(bytes, 0, bytes.Length - 3)));
            Assert.Throws<FormatException>(() => RoomDef.FromBase64(Convert.ToBase64String(wrongVersion)));
            Assert.Throws<FormatException>(() => RoomDef.FromBase64(Convert.ToBase64String(outsideTheRoom)));
            Assert.Throws<FormatException>(() => RoomDef.FromBase64(code + "AAAA"));
        }

        [Fact]
        public void GetRoomIsNullPastTheEndsOfARegionAndForUnknownIDs()
        {
            var world = new WorldDef();
            int id = world.AddRoom(RoomDef.BuildEnclosedRoom(), RegionTypes.Intro, 0);

            // One room is reachable by its ID and by region and position, and both lookups must
            // give the very same object.
            Assert.Same(world.GetRoom(id), world.GetRoom(RegionTypes.Intro, 0));
            // Positions past either end of a region, a region that holds no rooms, and an ID never
            // handed out all give null rather than throwing.
            Assert.Null(world.GetRoom(RegionTypes.Intro, 1));
            Assert.Null(world.GetRoom(RegionTypes.Intro, -1));
            Assert.Null(world.GetRoom(RegionTypes.MainHub, 0));
            Assert.Null(world.GetRoom(id + 1));

            // The region entry is removed first and the room deleted after; once both are done,
            // neither the position nor the ID finds anything.
            world.GetRegion(RegionTypes.Intro).RemoveRoomEntryAt(0);
            world.DeleteRoom(id);
            Assert.Null(world.GetRoom(RegionTypes.Intro, 0));
            Assert.Null(world.GetRoom(id));

            // Here the room is deleted while still listed in Stage1, and the region must end up
            // empty, so DeleteRoom also drops the room's entry from its region.
            int stageRoom = world.AddRoom(RoomDef.BuildEnclosedRoom(), RegionTypes.Stage1, 0);
            world.DeleteRoom(stageRoom);
            Assert.Equal(0, world.GetRegion(RegionTypes.Stage1).Length);
        }

        [Fact]
        public void GameStateSavedAndLoadedKeepsProgressAndTimeAndOnlyFitsItsWorld()
        {
            var world = new WorldDef();
            world.AddRoom(RoomDef.BuildEnclosedRoom(), RegionTypes.Intro, 0);
            world.AddRoom(RoomDef.BuildEnclosedRoom(), RegionTypes.Stage1, 0);
            world.AddRoom(RoomDef.BuildEnclosedRoom(), RegionTypes.Stage1, 1);

            // A world filename no other run uses; the save's own path is read back through
            // state.Filename, and the world itself is only assigned in memory, never written.
            string worldFile = "Bastille Test " + Guid.NewGuid() + Constants.WorldFilenameSuffix;
            var state = GameState.CreateNew(worldFile, WorldTypes.System);
            state.MyWorld = world;
            state.SetRegionComplete(RegionTypes.Intro);
            state.SetRegionProgress(RegionTypes.Stage1, 1);
            // 26 hours, 2 minutes and 3 seconds: the time string must carry the hours past 24 as
            // 26:02:03 rather than wrapping them into a day.
            state.AddTime(new TimeSpan(26, 2, 3));
            state.AddPlayerDeath();
            state.OpenDoor(RegionTypes.Stage1);
            Assert.True(state.SaveGame());

            try
            {
                var loaded = GameState.Load(state.Filename);
                // The world is set on the loaded state as on the original before its progress and
                // doors are queried.
                loaded.MyWorld = world;

                Assert.True(loaded.IsRegionComplete(RegionTypes.Intro));
                Assert.Equal(1, loaded.GetRegionProgress(RegionTypes.Stage1));
                Assert.Equal(new TimeSpan(26, 2, 3), loaded.TotalTime);
                Assert.Equal("26:02:03", loaded.TotalTimeString);
                Assert.Equal(1, loaded.TotalDeathCount);
                Assert.Equal(DoorStates.Open, loaded.GetDoorState(RegionTypes.Stage1));
                Assert.Equal(state.SaveSlotID, loaded.SaveSlotID);

                string worldName = Path.GetFileNameWithoutExtension(worldFile);
                // The save fits only the world name, taken without its extension, and the world
                // type it was created with; the same name as a custom world, or another name, is
                // refused.
                Assert.True(GameState.IsValidSaveForWorld(state.Filename, worldName, WorldTypes.System));
                Assert.False(GameState.IsValidSaveForWorld(state.Filename, worldName, WorldTypes.Custom));
                Assert.False(GameState.IsValidSaveForWorld(state.Filename, "Another World", WorldTypes.System));
            }
            finally
            {
                File.Delete(state.Filename);
            }
        }
    }
}
