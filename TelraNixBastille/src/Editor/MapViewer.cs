/*
 * Draws a region's room map as a grid of 16-pixel cells, with markers for a circle, a goat icon,
 * exits, entrances, sheep and uncollected items. Initialize must run first: it fills a table that
 * maps each combination of open sides to a rotated room sprite, and it parks every marker sprite
 * offscreen. Callers then set Region, the optional visited-room table, the obtained-item list and
 * the marker positions. Update advances the goat blink timer, and Draw walks the region's
 * QuickMap, skipping rooms and things in undiscovered cells. Apart from the darkening shade,
 * nothing is drawn unless the region has multiple rooms.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille.LevelData;
using TelraNix.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelraNix.Bastille.Editor
{
    internal class MapViewer : Control
    {
        public readonly int WidthInTiles = 9;
        public readonly int HeightInTiles = 5;

        /// <summary>
        /// The key is a room's set of open sides. Draw looks up every map cell here, so a
        /// CardinalDirections value that Initialize does not add makes the lookup throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<CardinalDirections, Sprite> RoomSprites =
            new Dictionary<CardinalDirections, Sprite>();

        private RegionDef _region;
        public RegionDef Region
        {
            get { return _region; }
            set { _region = value; }
        }

        public bool Darkened { get; set; }

        private Sprite CircleSprite;
        private Sprite ItemSprite;
        private Sprite GoatSprite;

        private Sprite ExitSprite;
        private Sprite EntranceSprite;
        private Sprite SheepSprite;

        public override void Initialize()
        {
            RoomSprites[CardinalDirections.All] = GraphicsProvider.CreateParticle(TileIndex.Sprite4x0);

            RoomSprites[CardinalDirections.None] = GraphicsProvider.CreateParticle(TileIndex.Sprite7x0);

            // One tile per shape is reused, and Rotation turns it toward the open side or sides;
            // the single-opening tile serves West, East, North and South.
            RoomSprites[CardinalDirections.West] = GraphicsProvider.CreateParticle(TileIndex.Sprite8x0);
            RoomSprites[CardinalDirections.West].Rotation = Directions.Left;

            RoomSprites[CardinalDirections.East] = GraphicsProvider.CreateParticle(TileIndex.Sprite8x0);
            RoomSprites[CardinalDirections.East].Rotation = Directions.Right;

            RoomSprites[CardinalDirections.North] = GraphicsProvider.CreateParticle(TileIndex.Sprite8x0);
            RoomSprites[CardinalDirections.North].Rotation = Directions.Up;

            RoomSprites[CardinalDirections.South] = GraphicsProvider.CreateParticle(TileIndex.Sprite8x0);
            RoomSprites[CardinalDirections.South].Rotation = Directions.Down;

            RoomSprites[CardinalDirections.WestEast] = GraphicsProvider.CreateParticle(TileIndex.Sprite10x0);
            RoomSprites[CardinalDirections.WestEast].Rotation = Directions.Left;

            // NorthSouth keeps the tile's default rotation, while WestEast turns the same tile
            // Left.
            RoomSprites[CardinalDirections.NorthSouth] = GraphicsProvider.CreateParticle(TileIndex.Sprite10x0);

            RoomSprites[CardinalDirections.NorthWest] = GraphicsProvider.CreateParticle(TileIndex.Sprite9x0);
            RoomSprites[CardinalDirections.NorthWest].Rotation = Directions.Left;

            RoomSprites[CardinalDirections.NorthEast] = GraphicsProvider.CreateParticle(TileIndex.Sprite9x0);
            RoomSprites[CardinalDirections.NorthEast].Rotation = Directions.Up;

            RoomSprites[CardinalDirections.SouthEast] = GraphicsProvider.CreateParticle(TileIndex.Sprite9x0);
            RoomSprites[CardinalDirections.SouthEast].Rotation = Directions.Right;

            RoomSprites[CardinalDirections.SouthWest] = GraphicsProvider.CreateParticle(TileIndex.Sprite9x0);
            RoomSprites[CardinalDirections.SouthWest].Rotation = Directions.Down;

            RoomSprites[CardinalDirections.NorthSouthWest] = GraphicsProvider.CreateParticle(TileIndex.Sprite11x0);
            RoomSprites[CardinalDirections.NorthSouthWest].Rotation = Directions.Left;

            RoomSprites[CardinalDirections.NorthSouthEast] = GraphicsProvider.CreateParticle(TileIndex.Sprite11x0);
            RoomSprites[CardinalDirections.NorthSouthEast].Rotation = Directions.Right;

            RoomSprites[CardinalDirections.NorthWestEast] = GraphicsProvider.CreateParticle(TileIndex.Sprite11x0);
            RoomSprites[CardinalDirections.NorthWestEast].Rotation = Directions.Up;

            RoomSprites[CardinalDirections.SouthWestEast] = GraphicsProvider.CreateParticle(TileIndex.Sprite11x0);
            RoomSprites[CardinalDirections.SouthWestEast].Rotation = Directions.Down;

            RoomSprites[CardinalDirections.NorthSouthWestEast] = GraphicsProvider.CreateParticle(TileIndex.Sprite12x0);

            // All room sprites share the Foreground layer; the marker sprites below use X1 and X2.
            foreach (var sprite in RoomSprites.Values)
            {
                sprite.Layer = SpriteLayers.Foreground;
            }

            // Markers start at Offscreen, so none shows until it is given a position, either by a
            // Set...Position call or, for exit, entrance, sheep and item, by Draw.
            CircleSprite = GraphicsProvider.CreateParticle(TileIndex.Sprite6x0);
            CircleSprite.Layer = SpriteLayers.X2;
            CircleSprite.DrawPosition = Offscreen;

            GoatSprite = GraphicsProvider.CreateParticle(TileIndex.Sprite8x2);
            GoatSprite.Layer = SpriteLayers.X1;
            GoatSprite.DrawPosition = Offscreen;

            ExitSprite = GraphicsProvider.CreateParticle(TileIndex.Sprite9x2);
            ExitSprite.Layer = SpriteLayers.X2;
            ExitSprite.DrawPosition = Offscreen;

            ItemSprite = GraphicsProvider.CreateParticle(TileIndex.Sprite10x2);
            ItemSprite.Layer = SpriteLayers.X2;
            ItemSprite.DrawPosition = Offscreen;

            SheepSprite = GraphicsProvider.CreateParticle(TileIndex.Sprite11x2);
            SheepSprite.Layer = SpriteLayers.X2;
            SheepSprite.DrawPosition = Offscreen;

            EntranceSprite = GraphicsProvider.CreateParticle(TileIndex.Sprite12x2);
            EntranceSprite.Layer = SpriteLayers.X2;
            EntranceSprite.DrawPosition = Offscreen;

            base.Initialize();
        }

        /// <summary>
        /// Converts a cell to pixels by multiplying by 16 and adding the control's top-left; cell
        /// (2, 3) with top-left (40, 20) gives (72, 68).
        /// </summary>
        private Point FromMapPosition(MapPosition pos)
        {
            return
                new Point(
                    pos.X * 16 + TopLeftPosition.X,
                    pos.Y * 16 + TopLeftPosition.Y);
        }

        public void SetCirclePosition(MapPosition pos)
        {
            CircleSprite.DrawPosition = FromMapPosition(pos);
        }

        public void SetGoatPosition(MapPosition pos)
        {
            GoatSprite.DrawPosition = FromMapPosition(pos);
        }

        public void SetItemPosition(MapPosition pos)
        {
            ItemSprite.DrawPosition = FromMapPosition(pos);
        }

        /// <summary>
        /// When true, Update cycles the blink timer and Draw hides the goat for part of each cycle.
        /// </summary>
        public bool GoatIconBlinks;
        private readonly int GoatIconBlinkDelay = 45;
        private int _goatIconBlinkTimer;

        public RoomProgressionStates[,] VisitedRoomsTable { get; set; }
        public List<ThingTypes> ObtainedItemsList { get; set; }

        public override void Update(GameTime gameTime)
        {
            if (GoatIconBlinks)
            {
                // The timer wraps to 45 after passing below zero, so it cycles through 46 values,
                // 45 down to 0.
                if (--_goatIconBlinkTimer < 0)
                {
                    _goatIconBlinkTimer = GoatIconBlinkDelay;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// A semi-transparent dark grey laid over the whole control when Darkened is set.
        /// </summary>
        private static readonly Color Shade = new Color(32, 32, 32, 128);
        private static readonly Point Offscreen = new Point(-100, -100);

        public override void Draw(GameTime gameTime)
        {
            if (Darkened)
            {
                GraphicsProvider.DrawSolidRectangle(
                    MyArea,
                    Shade, SpriteLayers.X2);
            }

            if (_region != null)
            {
                if (_region.HasMultipleRooms)
                {
                    CardinalDirections[,] map = _region.QuickMap;
                    // GetUpperBound(0) is the X extent and GetUpperBound(1) is the Y extent, so
                    // QuickMap and VisitedRoomsTable are both indexed [x, y], and the visited
                    // table must be at least as large as the map.
                    for (int y = 0; y <= map.GetUpperBound(1); y++)
                    {
                        for (int x = 0; x <= map.GetUpperBound(0); x++)
                        {
                            bool displayRoom = false;

                            // A null visited table shows every room; otherwise only cells not
                            // marked Undiscovered are drawn.
                            if (VisitedRoomsTable == null)
                            {
                                displayRoom = true;
                            }
                            else
                            {
                                displayRoom = (VisitedRoomsTable[x, y] != RoomProgressionStates.Undiscovered);
                            }

                            if (displayRoom)
                            {
                                var spritePosition = new MapPosition(x, y);
                                // The same sprite instance is moved to each cell of that shape and
                                // drawn there.
                                var sprite = RoomSprites[map[x, y]];
                                sprite.DrawPosition = FromMapPosition(spritePosition);
                                sprite.Draw();
                            }
                        }
                    }

                    // The circle and goat are drawn whatever the visited table says, at their last
                    // set positions.
                    CircleSprite.Draw();

                    // Integer division makes the threshold 22, so the goat shows for the 23 timer
                    // values 45 to 23 and hides for 22 to 0; when blinking is off, it is always
                    // drawn.
                    if (!GoatIconBlinks || (_goatIconBlinkTimer > (GoatIconBlinkDelay / 2)))
                    {
                        GoatSprite.Draw();
                    }

                    // Things follow the same visibility rule as rooms, keyed by their map
                    // position.
                    foreach (MapPosition thingPos in _region.SpecialThingMap.Keys)
                    {
                        bool displayThing = false;

                        if (VisitedRoomsTable == null)
                        {
                            displayThing = true;
                        }
                        else
                        {
                            displayThing = (VisitedRoomsTable[thingPos.X, thingPos.Y] != RoomProgressionStates.Undiscovered);
                        }

                        if (displayThing)
                        {
                            ThingTypes thing = _region.SpecialThingMap[thingPos];

                            // Any ThingTypes value not listed in this switch draws nothing.
                            switch (thing)
                            {
                                case ThingTypes.StoryTablet:

                                    // Maps don't show the location of Story Tablets. It would spoil all the story surprises.

                                    break;

                                case ThingTypes.RegionExit:

                                    ExitSprite.DrawPosition = FromMapPosition(thingPos);
                                    ExitSprite.Draw();

                                    break;

                                case ThingTypes.RegionEntrance:

                                    EntranceSprite.DrawPosition = FromMapPosition(thingPos);
                                    EntranceSprite.Draw();

                                    break;

                                case ThingTypes.Sheep:

                                    SheepSprite.DrawPosition = FromMapPosition(thingPos);
                                    SheepSprite.Draw();

                                    break;

                                // Items:
                                case ThingTypes.DashItem:
                                case ThingTypes.DoubleJumpItem:
                                case ThingTypes.SummonScarabItem:
                                case ThingTypes.TeleportationItem:

                                    // Items already in ObtainedItemsList are hidden; a null list
                                    // shows every item.
                                    if (
                                        (ObtainedItemsList == null) ||
                                        (!ObtainedItemsList.Contains(thing))
                                        )
                                    {
                                        ItemSprite.DrawPosition = FromMapPosition(thingPos);
                                        ItemSprite.Draw();
                                    }

                                    break;
                            }
                        }
                    }
                }
            }

            base.Draw(gameTime);
        }
    }
}
