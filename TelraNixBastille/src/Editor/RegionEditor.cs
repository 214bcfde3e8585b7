/*
 * A menu control for editing a region's room grid. A cursor over a MapViewer picks a cell, and
 * buttons add or open rooms, set the entrance, cycle music and tileset, or switch to a copy mode
 * for cutting, copying and pasting rooms. Initialize must run before SetRegion, which wires the
 * region into the viewer and cursor, and SetRegion must run before Focus or input handling, which
 * read _region. Hover, edit, tileset and name changes are reported through events, and the cheat
 * sheet is rebuilt after each change to show the current mode's button labels.
 */
namespace TelraNix.Bastille.Editor
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Engine;
    using Engine.Menus;
    using LevelData;

    internal class RegionEditor : Control, ICheatSheetProvider, IKeyboardTextConsumer
    {
        private static readonly Color ActiveWindowColor = new Color(32, 96, 128, 255);

        private static readonly Color InactiveWindowColor = new Color(32, 32, 32, 255);

        public event RoomEventHandler RoomHover;

        public event RoomEventHandler RoomSelectedForEditing;

        public event EventHandler RegionTileSetChanged;

        public event RegionEventHandler RegionNameChanged;

        private Cursor _cursor;

        private CheatSheet _cheatSheet;

        private MapViewer _mapViewer;

        private Window _window;

        private Sprite _leftStickSprite;

        private RegionDef _region;

        /// <summary>
        /// Toggled by X; it switches HandleInput, the cheat sheet labels and the cursor colour
        /// between map editing and room copy/paste.
        /// </summary>
        private bool _copyRoomMode;

        /// <summary>
        /// Filled by cut or copy with a clone of the room under the cursor; it stays null until
        /// then, which hides the Paste label.
        /// </summary>
        private RoomDef _clipboardRoom;

        public MapPosition MapPosition
        {
            get
            {
                return new MapPosition(_cursor.X, _cursor.Y);
            }
        }

        public override void Initialize()
        {
            _mapViewer = new MapViewer();
            // The viewer is offset by (8, 16) from the control's corner and covers 144 by 80; the
            // cursor is placed at the same corner.
            _mapViewer.TopLeftPosition = new Point(TopLeftPosition.X + 8, TopLeftPosition.Y + 16);
            _mapViewer.SetArea(TopLeftPosition.X + 8, TopLeftPosition.Y + 16, 144, 80);
            AddChildControl(_mapViewer);

            _window = new Window();
            // Window dimensions are in 16-unit tiles: the control's corner divided by 16, spanning
            // 10 by 7 tiles.
            Rectangle windowArea = new Rectangle(
                TopLeftPosition.X / 16,
                TopLeftPosition.Y / 16,
                10,
                7);
            _window.SetDimensions(windowArea, ActiveWindowColor, InactiveWindowColor);
            AddChildControl(_window);

            _cursor = new Cursor();
            // SetRegion later replaces these limits with the region's width and height minus one.
            _cursor.XMax = 9;
            _cursor.YMax = 5;
            _cursor.TopLeftPosition = _mapViewer.TopLeftPosition;
            _cursor.Moved += new EventHandler(_cursor_Moved);
            _cursor.BlinkOff = true;
            _cursor.Style = CursorStyles.Cross;
            AddChildControl(_cursor);

            _cheatSheet = new CheatSheet();

            _leftStickSprite = GraphicsProvider.CreateButtonIcon(Buttons.LeftStick);

            base.Initialize();
        }

        /// <summary>
        /// Refreshes the region's quick map before rebuilding the sheet, so _region must already be
        /// set.
        /// </summary>
        public override void Focus()
        {
            Highlight = true;
            _region.RefreshQuickMap();
            RefreshCheatSheet();
            base.Focus();
        }

        public void RefreshCheatSheet()
        {
            // Labels are rebuilt from scratch for the current mode; entries that do not apply in
            // copy mode are set to null so edit-mode labels disappear.
            _cheatSheet.TitleText = string.Empty;

            if (!_copyRoomMode)
            {
                _cheatSheet.SubtitleText = "Map Edit Mode";

                bool roomExistsHere = (_region.GetRoomAt(MapPosition.FromPoint(_cursor.Position)) != null);

                if (roomExistsHere)
                {
                    _cheatSheet.SetText(
                        Buttons.A,
                        "Edit Room Contents:",
                        _cursor.Position.ToString());
                }
                else
                {
                    _cheatSheet.SetText(
                        Buttons.A,
                        "Add Room Here",
                        _cursor.Position.ToString());
                }

                _cheatSheet.SetText(
                    Buttons.RightTrigger,
                    "Set Entrance Position:",
                    _region.FirstRoomPosition.ToString());
                _cheatSheet.SetText(
                    Buttons.RightStick,
                    "Change Music:",
                    ((Songs)_region.SongID).ToString());
                _cheatSheet.SetText(
                    Buttons.Y,
                    "Change Tileset:",
                    _region.TileSet.ToString());
                _cheatSheet.SetText(
                    Buttons.X,
                    "Cut/Copy Room:",
                    _cursor.Position.ToString());
            }
            else
            {
                _cheatSheet.SubtitleText = "Room Copy Mode";

                if (_clipboardRoom != null)
                {
                    _cheatSheet.SetText(
                        Buttons.A,
                        "Paste Room",
                        string.Empty);
                }
                else
                {
                    _cheatSheet[Buttons.A] = null;
                }

                _cheatSheet[Buttons.B] = null;

                _cheatSheet.SetText(
                    Buttons.X,
                    "(Back to Region Editor)",
                    string.Empty);
                _cheatSheet.SetText(
                    Buttons.Y,
                    "Copy Room",
                    string.Empty);
                _cheatSheet.SetText(
                    Buttons.RightTrigger,
                    "Cut Room",
                    string.Empty);
                _cheatSheet[Buttons.RightStick] = null;
            }

            _cheatSheet.SetText(
                Buttons.Back,
                "Play Room",
                string.Empty);
            _cheatSheet.SetText(
                Buttons.Start,
                "File Menu",
                "Load, save...");
        }

        /// <summary>
        /// Switching regions moves the cursor to the entrance room and limits it to the region's
        /// grid; for example, a 12 by 8 region allows X 0 to 11 and Y 0 to 7.
        /// </summary>
        public void SetRegion(RegionDef newRegion)
        {
            _region = newRegion;
            _mapViewer.Region = _region;
            _mapViewer.SetCirclePosition(_region.FirstRoomPosition);
            _cursor.XMax = _region.Width - 1;
            _cursor.YMax = _region.Height - 1;
            _cursor.MoveTo(_region.FirstRoomPosition.ToPoint());
            RefreshCheatSheet();
        }

        public override void HandleInput()
        {
            base.HandleInput();
            // The cursor moves on every call in both modes before any button is read, so actions
            // apply to the cell it lands on.
            _cursor.Move(InputProvider.GetDirectionInput());

            if (!_copyRoomMode)
            {
                Directions rightStickInput = InputProvider.GetDirectionInputRightStickNew();

                if (rightStickInput != Directions.None)
                {
                    if (rightStickInput == Directions.Right)
                    {
                        _region.SongID++;
                    }
                    else if (rightStickInput == Directions.Left)
                    {
                        _region.SongID--;
                    }

                    // Song IDs wrap within 1 to 10: Right at 10 gives 11, which becomes 1, and
                    // Left at 1 gives 0, which becomes 10. Up or Down leave the ID unchanged but
                    // still refresh the sheet.
                    if (_region.SongID > 10)
                    {
                        _region.SongID = 1;
                    }

                    if (_region.SongID < 1)
                    {
                        _region.SongID = 10;
                    }

                    RefreshCheatSheet();
                }

                // The else-if chain handles at most one of A, Y, X or RightTrigger per call, in
                // that order of priority.
                if (InputProvider.IsButtonNew(Buttons.A))
                {
                    RoomDef room = _region.GetRoomAt(MapPosition.FromPoint(_cursor.Position));

                    if (room == null)
                    {
                        // An empty cell gets a new enclosed room, which is announced as hovered
                        // and, if there is a listener, opened for editing.
                        RoomDef newRoom = RoomDef.BuildEnclosedRoom();

                        _region.AddRoom(newRoom, MapPosition.FromPoint(_cursor.Position));
                        RoomHover(newRoom);

                        if (RoomSelectedForEditing != null)
                        {
                            RoomSelectedForEditing(newRoom);
                            return;
                        }
                    }
                    else
                    {
                        if (RoomSelectedForEditing != null)
                        {
                            RoomSelectedForEditing(room);
                            return;
                        }
                    }
                }
                else if (InputProvider.IsButtonNew(Buttons.Y))
                {
                    _region.NextTileSet();

                    if (RegionTileSetChanged != null)
                    {
                        RegionTileSetChanged(this, null);
                    }

                    RefreshCheatSheet();

                    // A tileset change marks the world data as modified.
                    WorldEditor.MyDataModified = true;

                    return;
                }
                else if (InputProvider.IsButtonNew(Buttons.X))
                {
                    _copyRoomMode = true;
                    RefreshCheatSheet();
                    return;
                }
                else if (InputProvider.IsButtonNew(Buttons.RightTrigger))
                {
                    // The entrance can only move onto an existing room; the circle marker is
                    // redrawn either way.
                    if (RoomAtCursor != null)
                    {
                        _region.FirstRoomPosition = MapPosition.FromPoint(_cursor.Position);
                    }

                    _mapViewer.SetCirclePosition(_region.FirstRoomPosition);
                    RefreshCheatSheet();
                    return;
                }
            }
            else
            {
                if (InputProvider.IsButtonNew(Buttons.A))
                {
                    if (_clipboardRoom != null)
                    {
                        // Each paste adds a new clone, so one clipboard room can be pasted into
                        // many cells.
                        RoomDef newRoom = _clipboardRoom.Clone();
                        _region.AddRoom(newRoom, MapPosition.FromPoint(_cursor.Position));
                        RoomHover(newRoom);
                        return;
                    }
                }
                else if (InputProvider.IsButtonNew(Buttons.RightTrigger))
                {
                    if (RoomAtCursor != null)
                    {
                        // Cut clones the room before deleting it, then gives RoomHover a new
                        // lookup of the cell, taken after the delete.
                        _clipboardRoom = RoomAtCursor.Clone();
                        _region.DeleteRoom(MapPosition.FromPoint(_cursor.Position));
                        RefreshCheatSheet();
                        RoomHover(RoomAtCursor);
                        return;
                    }
                }
                else if (InputProvider.IsButtonNew(Buttons.Y))
                {
                    if (RoomAtCursor != null)
                    {
                        _clipboardRoom = RoomAtCursor.Clone();
                        RefreshCheatSheet();
                        return;
                    }
                }
                else if (InputProvider.IsButtonNew(Buttons.X))
                {
                    _copyRoomMode = false;
                    RefreshCheatSheet();
                    return;
                }
            }
        }

        private RoomDef RoomAtCursor
        {
            get
            {
                return _region.GetRoomAt(MapPosition.FromPoint(_cursor.Position));
            }
        }

        public void GoToMapPosition(MapPosition mapPosition)
        {
            _cursor.MoveTo(mapPosition.ToPoint());
        }

        /// <summary>
        /// Hover is reported only when there is a subscriber, but the sheet is rebuilt in every
        /// case, so the A label switches between editing and adding as the cursor crosses rooms.
        /// </summary>
        private void _cursor_Moved(object sender, EventArgs e)
        {
            if (RoomHover != null)
            {
                RoomDef roomAtCursor = _region.GetRoomAt(MapPosition.FromPoint(_cursor.Position));

                if (roomAtCursor == null)
                {
                    _cheatSheet[Buttons.RightTrigger] = string.Empty;
                }
                else
                {
                    _cheatSheet[Buttons.RightTrigger] = "Set Entrance";
                }

                RoomHover(roomAtCursor);
            }

            RefreshCheatSheet();
        }

        public override void Update(GameTime gameTime)
        {
            _leftStickSprite.DrawPosition = TopLeftPosition;

            // The viewer, window and stick icon show only while this control has exclusive focus.
            if (HasExclusiveFocus)
            {
                _leftStickSprite.Invisible = false;
                _mapViewer.Visible = true;
                _window.Visible = true;
            }
            else
            {
                _leftStickSprite.Invisible = true;
                _mapViewer.Visible = false;
                _window.Visible = false;
            }

            if (!_copyRoomMode)
            {
                // The cursor colour shows the mode: white for map editing, cyan for copying.
                _cursor.DrawColor = Color.White;
            }
            else
            {
                _cursor.DrawColor = Color.Cyan;
            }

            // The cursor shows only while highlighted, which Focus sets, and blinks only while
            // focused.
            _cursor.Visible = Highlight;
            _cursor.BlinkOff = !HasFocus;
            base.Update(gameTime);
        }

        #region IKeyboardTextConsumer Members

        public void SetKeyboardText(string text)
        {
            // Names are capped at 25 characters: a 30-character entry keeps its first 25 and logs
            // a notice before the region is renamed and RegionNameChanged fires.
            if (text.Length > 25)
            {
                DebugHud.Log("Region name too long, truncating to 25 chars.");
                text = text.Substring(0, 25);
            }

            _region.Name = text;
            if (RegionNameChanged != null)
            {
                RegionNameChanged(_region);
            }

            RefreshCheatSheet();
        }

        #endregion

        /// <summary>
        /// Set by Focus; Update uses it to show or hide the cursor.
        /// </summary>
        public bool Highlight { get; set; }

        public CheatSheet CheatSheet
        {
            get { return _cheatSheet; }
        }
    }
}
