using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Actors.Dynamics;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Tests.Helpers;
using Xunit;

namespace TelraNix.Bastille.Tests.Actors
{
    /// <summary>
    /// Rooms built from things and run frame by frame through RoomInstance, as the action scene
    /// runs them.
    /// </summary>
    [Collection("Game")]
    public class RoomTests
    {
        private readonly GameSession _game;

        public RoomTests(GameSession game)
        {
            _game = game;
        }

        private sealed class TestRoom
        {
            public RoomInstance Room;
            public Goat Goat;

            public void Step(int frames)
            {
                for (int i = 0; i < frames; i++)
                    Room.Update(new GameTime());
            }
        }

        private TestRoom Load(RoomDef roomDef)
        {
            return _game.Do(() =>
            {
                var room = new RoomInstance(_game.Game, Constants.RoomWidthInTiles, Constants.RoomHeightInTiles);
                var world = new WorldDef();
                world.AddRoom(roomDef, RegionTypes.Intro, 0);
                room.LoadFromDefinition(roomDef, new GameState(world, -1));
                var goat = new Goat();
                room.AddActor(goat.ScarabLink);
                goat.WarpToScreenPosition(roomDef.StartPosition.X * 16 + 8 + 1, roomDef.StartPosition.Y * 16 + 8 + 2);
                room.AddActor(goat);
                return new TestRoom { Room = room, Goat = goat };
            });
        }

        [Fact]
        public void GoatLandsOnTheFloor()
        {
            var room = RoomDef.BuildEnclosedRoom();
            room.StartPosition = new Point(5, 8);
            var test = Load(room);

            _game.Do(() => test.Step(90));

            Assert.False(_game.Do(() => test.Goat.IsExpired));
            Assert.True(_game.Do(() => test.Goat.DynamicBody.IsSupported));
            Assert.Equal(13 * 16 - 6, _game.Do(() => test.Goat.Body.YScreenPixels));
        }
    }
}
