/*
 * Editor palette control that lays out a fixed grid of placeable thing definitions as icons and
 * lets the user pick one with a keyboard-driven cursor or a mouse click. Initialize must run
 * first, since it creates the cursor and windows that OnPositionChanged and HandleInput use.
 * BuildActorsRepresentingThings then turns each definition into an actor only to get its icon
 * sprite, and positions those sprites. Whenever the cursor moves, the definition under it becomes
 * ThingTemplate and ThingTemplateChanged fires. In both grids the first index is the horizontal
 * column and the second is the row, and the 8-pixel left and 16-pixel top margins are shared by
 * sprite placement, cursor placement and mouse hit-testing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.Actors;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace TelraNix.Bastille.Editor
{
    class ThingSelector : Control
    {
        private Dictionary<ThingDef, Point> _thingDefLocations =
            new Dictionary<ThingDef, Point>();

        
        /// <summary>
        /// The sprite grid is 15 columns by 5 rows. Only the cells covered by _thingDefGrid are
        /// ever filled; the rest stay null and are skipped by placement and drawing.
        /// </summary>
        const int TileGridWidth = 15;
        const int TileGridHeight = 5;
        private Sprite[,] _spriteGrid = new Sprite[TileGridWidth, TileGridHeight];

        /// <summary>
        /// Each brace group here is one screen column of four entries stacked top to bottom, so the
        /// array is 15 by 4. GetUpperBound(0) is 14 and GetUpperBound(1) is 3, and these become the
        /// cursor's XMax and YMax.
        /// </summary>
        private ThingDef[,] _thingDefGrid = new ThingDef[,]
        {
            { new ThingDef(ThingTypes.Wall, 0), new ThingDef(ThingTypes.Wall, 1), new ThingDef(ThingTypes.Wall, 2), new ThingDef(ThingTypes.Wall, 3) },
            { new ThingDef(ThingTypes.Emptiness), new ThingDef(ThingTypes.Shroud), new ThingDef(ThingTypes.WoodWall), new ThingDef(ThingTypes.IceWall)},
            { new ThingDef(ThingTypes.BoneWall), new ThingDef(ThingTypes.StoneBlock), new ThingDef(ThingTypes.WoodCrate), new ThingDef(ThingTypes.IceBlock) },
            { new ThingDef(ThingTypes.TntWheel), new ThingDef(ThingTypes.TntBlock), new ThingDef(ThingTypes.PlasmaBlock), new ThingDef(ThingTypes.Emptiness) },
            { new ThingDef(ThingTypes.HalfWall, Directions.West), new ThingDef(ThingTypes.HalfWall, Directions.North), new ThingDef(ThingTypes.HalfWall, Directions.East), new ThingDef(ThingTypes.HalfWall, Directions.South) },
            { new ThingDef(ThingTypes.ForegroundDecoration, 1), new ThingDef(ThingTypes.ForegroundDecoration, 0), new ThingDef(ThingTypes.ForegroundDecoration, 2), new ThingDef(ThingTypes.ForegroundDecoration, 3) },
            { new ThingDef(ThingTypes.FloorSwitch), new ThingDef(ThingTypes.PressurePlateSpringloaded), new ThingDef(ThingTypes.SkullSensor), new ThingDef(ThingTypes.BlockBackgroundSensor) },
            { new ThingDef(ThingTypes.MovingBlock), new ThingDef(ThingTypes.ShroudedMovingBlock), new ThingDef(ThingTypes.TrapDoor, Directions.EastWest), new ThingDef(ThingTypes.Elevator) },
            { new ThingDef(ThingTypes.ConveyorBelt), new ThingDef(ThingTypes.PerpetualConveyorBelt), new ThingDef(ThingTypes.ReversingConveyorBelt), new ThingDef(ThingTypes.Gargoyle, Directions.North) },
            { new ThingDef(ThingTypes.LightningMachine), new ThingDef(ThingTypes.DummyConductor), new ThingDef(ThingTypes.BuzzSaw), new ThingDef(ThingTypes.BuzzSawReversed) },
            { new ThingDef(ThingTypes.Guard), new ThingDef(ThingTypes.RoomExit), new ThingDef(ThingTypes.PickupGem), new ThingDef(ThingTypes.TeleportationItem) },
            { new ThingDef(ThingTypes.BackgroundDecoration, 0), new ThingDef(ThingTypes.BackgroundDecoration, 1), new ThingDef(ThingTypes.BackgroundDecoration, 2), new ThingDef(ThingTypes.BackgroundDecoration, 3) },

            { new ThingDef(ThingTypes.EmptyRail), new ThingDef(ThingTypes.StraightRail, Directions.NorthSouth), new ThingDef(ThingTypes.StraightRail, Directions.EastWest), new ThingDef(ThingTypes.CrossRail) },
            { new ThingDef(ThingTypes.ElbowRail, Directions.NorthEast), new ThingDef(ThingTypes.ElbowRail, Directions.EastSouth), new ThingDef(ThingTypes.ElbowRail, Directions.SouthWest), new ThingDef(ThingTypes.ElbowRail, Directions.WestNorth) },
            { new ThingDef(ThingTypes.TerminalRail, Directions.North), new ThingDef(ThingTypes.TerminalRail, Directions.East), new ThingDef(ThingTypes.TerminalRail, Directions.South), new ThingDef(ThingTypes.TerminalRail, Directions.West) },

        };

        /// <summary>
        /// Scroll amount in whole rows; in RefreshTilePositions each step moves every icon up by 24
        /// pixels (16 plus padding).
        /// </summary>
        private int _scrollY = 0;

        /// <summary>
        /// Gap between the 16-pixel icons, giving a 24-pixel pitch that is used by placement,
        /// hit-testing and the width calculation.
        /// </summary>
        private int _tilePadding = 8;

        private Cursor _cursor;

        private Window _window;
        private Window _window2;

        /// <summary>
        /// Region the palette was built for; it is used only to turn RoomExit into RegionEntrance
        /// in the main hub.
        /// </summary>
        private RegionTypes _myRegion;
        private int _verticalOffset;

        public ThingSelector()
        {

        }


        public event EventHandler ThingTemplateChanged;

        public void ShowCursor()
        {
            this._cursor.Visible = true;
        }

        public void HideCursor()
        {
            this._cursor.Visible = false;
        }

        /// <summary>
        /// The currently chosen thing.
        /// </summary>
        public ThingDef ThingTemplate { get; private set; }

        #region Input

        public override void HandleInput()
        {
            // Keyboard or pad movement goes through the cursor, which raises the Moved or
            // HitBoundary events handled below.
            Directions mv = MyController.AltCursor.GetSmartDirection();
            this._cursor.Move(mv);

            if (MyController.MouseCursor.LeftClickNew)
            {
                Point mousePosition = new Point(MyController.MouseCursor.X, MyController.MouseCursor.Y);
                Rectangle drawBox = this.MyArea;
                if (drawBox.Contains(mousePosition))
                {
                    // Offset into the icon area, removing the same 8 and 16 pixel margins that are
                    // used when placing sprites.
                    Point pt = new Point(
                        mousePosition.X - 8 - this.MyArea.X,
                        mousePosition.Y - 16 - this.MyArea.Y);


                    if (pt.X >= 0 && pt.Y >= 0)
                    {
                        // Adding half the padding puts the column boundary in the middle of the
                        // gap, so a click in the gap picks the nearer icon. A pt.X of 19 gives
                        // 23/24 = 0, and a pt.X of 20 gives 24/24 = 1, while icon 1 starts at 24.
                        int X = (pt.X + _tilePadding / 2) / (16 + _tilePadding);
                        int Y = (pt.Y + _tilePadding / 2) / (16 + _tilePadding);

                        this._cursor.WarpTo(new Point(X, Y));
                    }
                }
            }

            base.HandleInput();
        }

        #endregion

        /// <summary>
        /// Creates an actor per definition only to fetch its icon; definitions whose CreateActor
        /// returns null leave an empty cell. The region is stored, but ThingTemplate is not
        /// recomputed here, so the RoomExit substitution follows a region change only after Refresh
        /// or a cursor move.
        /// </summary>
        public void BuildActorsRepresentingThings(RegionTypes regionType)
        {
            // :: Hardcoded list of available actors:
            for (int i = 0; i <= this._thingDefGrid.GetUpperBound(0); i++)
            {
                for (int j = 0; j <= this._thingDefGrid.GetUpperBound(1); j++)
                {

                    ThingDef thingDef = this._thingDefGrid[i, j];
                    Actor actor = thingDef.CreateActor(i, j);
                    if (actor == null)
                        continue;
                    // :: Get the image of this guy
                    Sprite drawImage = actor.GetThingSelectorIcon();
                    this._spriteGrid[i, j] = drawImage;
                }
            }

            // :: UI Initialization ::
            this._verticalOffset = 0;
            this.RefreshTilePositions();
            this._myRegion = regionType;

        }

        #region Control Overrides

        public override void Initialize()
        {
            // The cursor's range is taken from the definition grid, not the sprite grid, so it
            // covers 15 columns and 4 rows.
            this._cursor = new Cursor();
            _cursor.XMax = this._thingDefGrid.GetUpperBound(0);
            _cursor.YMax = this._thingDefGrid.GetUpperBound(1);
            _cursor.Moved += _cursor_Moved;
            _cursor.HitBoundary += _cursor_HitBoundary;
            _cursor.Style = CursorStyles.OuterBorder;
            _cursor.BlinkOff = true;
            this._cursor.DrawColor = Microsoft.Xna.Framework.Color.Yellow;
            base.AddChildControl(this._cursor);

            // :: Compute our own width based on the width of the grid ::
            this.Width = (this._thingDefGrid.GetUpperBound(0) + 2) * (16 + this._tilePadding) - 16;
            // With 15 columns, the width above is (14 + 2) * 24 - 16 = 368 pixels.
            // OnPositionChanged turns 368 by 112 into a 23 by 7 tile window.
            this.Height = 112;
            this._cursor.Initialize();

            // Padding is assigned after the cursor's own Initialize call.
            this._cursor.PaddingX = 8;
            this._cursor.PaddingY = 8;

            this._window = new Window();
            base.AddChildControl(this._window);

            this._window2 = new Window();
            base.AddChildControl(this._window2);

            base.Initialize();
        }

        protected override void OnPositionChanged()
        {
            // The window is measured in 16-pixel tiles, so position and size are divided by 16
            // with integer truncation.
            _window.SetDimensions(new Rectangle(base.TopLeftPosition.X / 16, base.TopLeftPosition.Y / 16, this.Width / 16, this.Height / 16), Color.White, Color.White);


            // The cursor origin uses the same +8, +16 margin as the icons, so its cell frames line
            // up with them.
            this._cursor.TopLeftPosition = new Point(base.TopLeftPosition.X + 8, base.TopLeftPosition.Y + 16);
            this.RefreshTilePositions();
            base.OnPositionChanged();
        }

        /// <summary>
        /// Reacts only when the boundary was reached by a fresh press on the matching axis,
        /// checking Y first. It then warps the cursor to the edge cell of that axis in the pressed
        /// direction and keeps the other coordinate.
        /// </summary>
        void _cursor_HitBoundary(object sender, Directions direction)
        {
            if (MyController.AltCursor.InputNewY == direction)
            {
                // :: Jerk it off the end ::
                if (direction == Directions.North)
                {
                    this._cursor.WarpTo(new Point(this._cursor.X, 0));
                }
                else
                {
                    this._cursor.WarpTo(new Point(this._cursor.X, this._cursor.YMax));
                }
            }
            else if (MyController.AltCursor.InputNewX == direction)
            {
                // :: Jerk it off the end ::
                if (direction == Directions.West)
                {
                    this._cursor.WarpTo(new Point(0, this._cursor.Y));
                }
                else
                {
                    this._cursor.WarpTo(new Point(this._cursor.XMax, this._cursor.Y));
                }
            }
        }

        #endregion

        #region Internal Stuff


        /// <summary>
        /// Uses the first index as the column for x and the second as the row for y. The null
        /// checks on the grid and on each cell let it run before any sprites are built, as
        /// OnPositionChanged may. For example, cell [2,1] with top-left (100, 50) lands at (100 +
        /// 48 + 8, 50 + 24 + 16) = (156, 90) when there is no scroll.
        /// </summary>
        private void RefreshTilePositions()
        {
            if (this._spriteGrid == null)
                return;
            for (int i = 0; i <= this._spriteGrid.GetUpperBound(1); i++)
            {
                for (int j = 0; j <= this._spriteGrid.GetUpperBound(0); j++)
                {
                    if (this._spriteGrid[j, i] == null)
                        continue;
                    int x = (j * 16) + (j * this._tilePadding) + base.TopLeftPosition.X + 8;
                    int y = (i * 16) + (i * this._tilePadding) + base.TopLeftPosition.Y + 16;

                    y -= (16 + this._tilePadding) * (this._scrollY) - this._verticalOffset;
                    Sprite sprite = this._spriteGrid[j, i];
                    sprite.DrawPosition = new Point(x, y);
                    sprite.Layer = SpriteLayers.UIGraphics;
                }
            }
        }

        /// <summary>
        /// Called on cursor moves and by Refresh with null arguments. It falls back to Emptiness
        /// when the cursor sits outside the definition grid. Setting yellow marks that the
        /// palette's pick is the current template again.
        /// </summary>
        private void _cursor_Moved(object sender, EventArgs e)
        {
            _cursor.DrawColor = Color.Yellow;
            ThingDef thingType = ThingDef.Emptiness;
            try
            {
                thingType = this._thingDefGrid[this._cursor.X, this._cursor.Y];
            }
            catch (IndexOutOfRangeException) { }

            // :: Special case for region exit ::
            if (thingType.ThingType == ThingTypes.RoomExit && this._myRegion == RegionTypes.MainHub)
            {
                // In the main hub, the room exit slot places a region entrance instead.
                thingType = new ThingDef(ThingTypes.RegionEntrance);

            }

            this.ThingTemplate = thingType;

            // The event is raised with null EventArgs, so handlers read ThingTemplate instead.
            if (this.ThingTemplateChanged != null)
                this.ThingTemplateChanged(this, null);
        }


        #endregion

        #region Rendering

        /// <summary>
        /// Draws the icons column by column, skipping empty cells, then lets the base draw the
        /// child controls such as the cursor and windows.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (this._spriteGrid != null)
            {
                Sprite[,] sprites = this._spriteGrid;
                int columnCount = sprites.GetLength(0);
                int rowCount = sprites.GetLength(1);
                for (int column = 0; column < columnCount; column++)
                {
                    for (int row = 0; row < rowCount; row++)
                    {
                        Sprite thingVisual = sprites[column, row];
                        if (thingVisual != null)
                        {
                            thingVisual.Draw();
                        }
                    }
                }
            }

            base.Draw(gameTime);
        }

        #endregion

        /// <summary>
        /// Only greys the cursor; newThing is not read. The next Moved event from the cursor turns
        /// it yellow again.
        /// </summary>
        internal void NotifyThingTemplateChanged(ThingDef newThing)
        {
            _cursor.DrawColor = Color.Gray;
        }

        /// <summary>
        /// Re-reads the cell under the cursor and raises ThingTemplateChanged again, for example
        /// after BuildActorsRepresentingThings has changed the region.
        /// </summary>
        internal void Refresh()
        {
            this._cursor_Moved(null, null);
        }
    }
}
