/*
 * Lays out a world's regions as eleven stacked room strips, one per region type, and moves a grid
 * cursor over them to pick, add, reorder and move rooms. SetWorld binds each strip to its region
 * and resets the cursor. Every cursor move or edit then runs RoomHover, which points the shared
 * RoomEditor at the slot under the cursor and rewrites the cheat sheet labels. HandleInput has two
 * modes, set by _roomSelected. In browse mode, actions edit, select, retile, rename or change the
 * music of the hovered region. In room-selected mode, cursor moves carry the room along, and
 * delete or duplicate apply to it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.LevelData;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Editor
{
   class StageLayoutControl : Controls.Control, ICheatSheetProvider
   {
      /// <summary>
      /// Raised with null event arguments when the rename-region action is pressed in browse mode;
      /// no text is edited by this control itself.
      /// </summary>
      public event EventHandler RenameRegionSelected;

      /// <summary>
      /// RoomHover points this editor at the hovered region and room. It must be assigned before
      /// the control gets focus or input, since RoomHover and HandleInput use it without a null
      /// check.
      /// </summary>
      public RoomEditor RoomEditor { get; set; }
      public WorldDef MyWorld { get; private set; }

      /// <summary>
      /// Index i gives the region type of strip i, which is also cursor row i. Up and Down moves in
      /// room-selected mode step to the neighbouring entry, so this order decides which region a
      /// carried room lands in.
      /// </summary>
      private static readonly List<RegionTypes> RegionTypesListInOrder = new List<RegionTypes>()
         {
            RegionTypes.Intro,
            RegionTypes.MainHub,
            RegionTypes.Stage1,
            RegionTypes.Stage2,
            RegionTypes.Stage3,
            RegionTypes.Stage4,
            RegionTypes.Stage5,
            RegionTypes.Stage6,
            RegionTypes.Stage7,
            RegionTypes.Stage8,
            RegionTypes.FinalStage
         };

      private CheatSheetElement _csSelectRoom;

      /// <summary>
      /// Set by SetWorld for worlds that have no filename. It is cleared the next time the control
      /// is focused, and that focus opens the room editor on the hovered slot at once.
      /// </summary>
      private bool _autoFocusRoomEditor;

      private RoomStripControl[] _roomStrips;
      private Controls.Cursor _cursor;

      /// <summary>
      /// Strip on the cursor's row as of the last RoomHover. It is null until the first hover, so
      /// CurrentRegion and CurrentRegionPosition throw a NullReferenceException before then.
      /// </summary>
      private RoomStripControl _currentStrip;

      /// <summary>
      /// True while a room is picked up: cursor moves then relocate the room, and the room-selected
      /// cheat sheet is shown.
      /// </summary>
      private bool _roomSelected;

      private bool _suspendInputForOneFrame;

      private CheatSheetElement _csEditOrAddRoom;
      private CheatSheetElement _csChangeTileset;
      private CheatSheetElement _csChangeMusic;
      private CheatSheetElement _csRenameRegion;
      private CheatSheet _cheatSheet;
      private CheatSheet _roomSelectedCheatSheet;

      /// <summary>
      /// Binds each strip to the matching region of the world, or clears them all when world is
      /// null. With a world, the subtitle takes the world title and the cursor returns to the
      /// top-left slot. RoomHover is not called here, so the room editor catches up on the next
      /// focus or cursor move.
      /// </summary>
      public void SetWorld(WorldDef world)
      {
         MyWorld = world;
         foreach (var roomStrip in _roomStrips)
         {
            if (MyWorld == null)
               roomStrip.SetRegion(null);
            else
            {
               var region = MyWorld.GetRegion(roomStrip.RegionType);
               roomStrip.SetRegion(region);
            }
         }
         if (MyWorld != null)
         {
            _cheatSheet.SubtitleText = MyWorld.Title;
            _cursor.MoveTo(new Point(0, 0));
         }
         if (MyWorld != null && !MyWorld.HasFilename)
            _autoFocusRoomEditor = true;
      }

      public RegionDef CurrentRegion
      {
         get { return _currentStrip.MyRegion; }
      }

      /// <summary>
      /// Slot position reported by the hovered strip. EditOrAddRoomHere inserts new rooms there and
      /// then moves the cursor to it, so it can differ from the cursor column.
      /// </summary>
      public int CurrentRegionPosition
      {
         get { return _currentStrip.CurrentRegionPosition; }
      }

      public override void Initialize()
      {
         // Eleven strips, one per entry of RegionTypesListInOrder, placed 24 pixels apart; cursor
         // row i sits over strip i.
         _roomStrips = new RoomStripControl[11];
         for (int i = 0; i < _roomStrips.Length; i++)
         {
            var regionType = RegionTypesListInOrder[i];
            _roomStrips[i] = new RoomStripControl(regionType);
            _roomStrips[i].TopLeftPosition = new Point(TopLeftPosition.X, TopLeftPosition.Y + i * 24);
            AddChildControl(_roomStrips[i]);
         }

         _cursor = new Controls.Cursor();
         _cursor.Style = CursorStyles.RoomGrabber;
         // YMax of 10 matches the last strip index, which matters because RoomHover indexes
         // _roomStrips by the cursor row.
         _cursor.XMax = 19;
         _cursor.YMax = 10;
         _cursor.PaddingX = 0;
         _cursor.PaddingY = 8;
         // Offset right by the strip's room sprite offset so the cursor columns start where the
         // strips draw their rooms.
         _cursor.TopLeftPosition = new Point(TopLeftPosition.X + RoomStripControl.RoomSpriteOffsetX, TopLeftPosition.Y);
         AddChildControl(_cursor);

         _cheatSheet = new CheatSheet();
         _cheatSheet.TitleText = MenuStrings.WorldEditor + " - " + MenuStrings.StageLayout;
         // The focus handler syncs the room editor and consumes _autoFocusRoomEditor.
         Focused += StageLayoutControl_Focused;

         _csEditOrAddRoom = new CheatSheetElement();
         _csEditOrAddRoom.SetMappedAction(PlayerActions.EditRoom);
         _cheatSheet.AddElement(_csEditOrAddRoom);
         _csSelectRoom = new CheatSheetElement(MenuStrings.SelectRoom);
         _csSelectRoom.SetMappedAction(PlayerActions.EditSelectRoom);
         _cheatSheet.AddElement(_csSelectRoom);
         _csRenameRegion = new CheatSheetElement(MenuStrings.RenameRegion);
         _csRenameRegion.SetMappedAction(PlayerActions.EditRenameRegion);
         _cheatSheet.AddElement(_csRenameRegion);
         _csChangeTileset = new CheatSheetElement(MenuStrings.ChangeTileset);
         _csChangeTileset.SetMappedAction(PlayerActions.EditChangeVisualStyle);
         _cheatSheet.AddElement(_csChangeTileset);
         _csChangeMusic = new CheatSheetElement(MenuStrings.ChangeMusic);
         // Music is changed with left and right on the alternate cursor rather than with a button
         // action.
         _csChangeMusic.SetMappedAction(MyController.AltCursor, true);
         _cheatSheet.AddElement(_csChangeMusic);
         _cheatSheet.AddElement(WorldEditor._csPlayLevel);
         _cheatSheet.AddElement(WorldEditor._csMainMenu);


         // Second sheet, shown in place of the main one while a room is selected (see the
         // CheatSheet property).
         _roomSelectedCheatSheet = new CheatSheet();
         _roomSelectedCheatSheet.TitleText = MenuStrings.RoomSelected;
         {
            var csRelocateRoom = new CheatSheetElement(MenuStrings.RelocateRoom);
            csRelocateRoom.SetMappedAction(MyController.Cursor, false);
            _roomSelectedCheatSheet.AddElement(csRelocateRoom);

            var csCopyRoom = new CheatSheetElement(MenuStrings.DuplicateRoom);
            csCopyRoom.SetMappedAction(PlayerActions.EditCopy);
            _roomSelectedCheatSheet.AddElement(csCopyRoom);

            var csDeleteRoom = new CheatSheetElement(MenuStrings.DeleteRoom);
            csDeleteRoom.SetMappedAction(PlayerActions.Delete);
            _roomSelectedCheatSheet.AddElement(csDeleteRoom);

            var csBackToStageLayout = new CheatSheetElement(MenuStrings.BackToStageLayout);
            csBackToStageLayout.SetMappedAction(PlayerActions.EditSelectRoom);
            _roomSelectedCheatSheet.AddElement(csBackToStageLayout);

            // Runs after every child control has been added.
            base.Initialize();
         }

      }

      void StageLayoutControl_Focused(object sender, EventArgs e)
      {
         RoomHover();

         if (_autoFocusRoomEditor)
         {
            _autoFocusRoomEditor = false;
            EditOrAddRoomHere();
         }
      }

      /// <summary>
      /// Moves the highlight to the cursor's strip and column. It points RoomEditor at that slot's
      /// room, or at no room when the strip reports a negative highlight. In selected mode, the
      /// cursor is pulled to whatever slot the strip actually highlighted, so the carried room and
      /// the cursor stay together. Without a world it returns early and leaves the strips
      /// unchanged.
      /// </summary>
      private void RoomHover()
      {
         if (MyWorld == null)
            return;
         if (_currentStrip != null)
            _currentStrip.TryHighlight(-1);
         _currentStrip = _roomStrips[_cursor.Y];
         _currentStrip.TryHighlight(_cursor.X);
         if (_roomSelected && _cursor.X != _currentStrip.HighlightPosition)
            _cursor.WarpTo(new Point(_currentStrip.HighlightPosition, _cursor.Y));

         if (_currentStrip.HighlightPosition >= 0)
         {
            RoomEditor.SetRegion(_currentStrip.MyRegion);
            var room = MyWorld.GetRoom(_currentStrip.CurrentRoomID);
            RoomEditor.SetRoom(room);
         }
         else
            RoomEditor.SetRoom(null);

         // An empty slot turns the edit action into add and hides select, since there is no room
         // to pick up.
         if (RoomEditor.MyRoom == null)
         {
            _csEditOrAddRoom.UpperLine = MenuStrings.AddRoom;
            _csSelectRoom.Hidden = true;
         }
         else
         {
            _csEditOrAddRoom.UpperLine = MenuStrings.EditRoom;
            _csEditOrAddRoom.LowerLine = MenuStrings.RoomNumber + RoomEditor.MyRoom.ID;
            _csSelectRoom.LowerLine = _csEditOrAddRoom.LowerLine;
            _csSelectRoom.Hidden = false;
         }


         // The region labels always refresh, since the tileset, music and rename actions all
         // change the hovered region.
         _csChangeTileset.LowerLine = CurrentRegion.TileSet.ToString();
         _csChangeMusic.LowerLine = ((Songs)CurrentRegion.SongID).ToString();
         _csRenameRegion.LowerLine = CurrentRegion.Name;

         RefreshNeeded = true;
      }

      /// <summary>
      /// Opens the room editor on the hovered room. On an empty slot it first builds an enclosed
      /// room and adds it to the hovered region at CurrentRegionPosition. It then moves the cursor
      /// there and re-hovers, so RoomEditor holds the new room before it gets focus.
      /// </summary>
      private void EditOrAddRoomHere()
      {
         if (RoomEditor.MyRoom != null)
            RoomEditor.Focus();
         else
         {
            var newRoom = RoomDef.BuildEnclosedRoom();
            int newRoomID = MyWorld.AddRoom(newRoom, CurrentRegion.RegionType, CurrentRegionPosition);
            _cursor.WarpTo(new Point(CurrentRegionPosition, _cursor.Y));
            RoomHover();
            RoomEditor.Focus();
         }
      }


      public override void HandleInput()
      {
         // The cursor moves first. In the switch below, _cursor is therefore already at the new
         // slot, while CurrentRegion (not yet re-hovered) is still the region the room came from.
         Directions cursorDirs = MyController.Cursor.GetSmartDirection();
         bool cursorMoved = _cursor.Move(cursorDirs);
         if (cursorMoved)
         {
            if (_roomSelected)
            {
               switch (cursorDirs)
               {
                  case Directions.Left:
                     // Moving left leaves the room at X+1, and swapping it into X carries it
                     // along; if the swap fails, the cursor steps back so it stays on the room.
                     // Example: moving from column 4 to 3 swaps slots 3 and 4.
                     bool moved = CurrentRegion.SwapPositions(_cursor.X, _cursor.X + 1);
                     if (!moved)
                        _cursor.Move(Directions.Right);
                     break;
                  case Directions.Right:
                     moved = CurrentRegion.SwapPositions(_cursor.X, _cursor.X - 1);
                     if (!moved)
                        _cursor.Move(Directions.Left);
                     break;

                  case Directions.Up:
                     {
                        // Takes the room out of the old region and inserts it at the same column
                        // in the region one entry earlier. _roomStrips[_cursor.Y] is already the
                        // destination strip, so a column past its end is clamped to that strip's
                        // last slot.
                        int currentPosition = CurrentRegion.RemoveRoomEntryAt(_cursor.X);
                        int currentIndex = RegionTypesListInOrder.IndexOf(CurrentRegion.RegionType);
                        RegionTypes newRegionType = RegionTypesListInOrder[currentIndex - 1];
                        RegionDef newRegionTypeRegion = MyWorld.GetRegion(newRegionType);
                        newRegionTypeRegion.InsertRoom(currentPosition, _cursor.X);
                        if (_cursor.X >= _roomStrips[_cursor.Y].MyRegion.Length)
                           _cursor.WarpTo(new Point(_roomStrips[_cursor.Y].MyRegion.Length - 1, _cursor.Y));
                        break;
                     }
                  case Directions.Down:
                     {
                        // Same as Up, but with the region one entry later in the list.
                        int currentPosition = CurrentRegion.RemoveRoomEntryAt(_cursor.X);
                        int currentIndex = RegionTypesListInOrder.IndexOf(CurrentRegion.RegionType);
                        RegionTypes newRegionType = RegionTypesListInOrder[currentIndex + 1];
                        RegionDef newRegionTypeRegion = MyWorld.GetRegion(newRegionType);
                        newRegionTypeRegion.InsertRoom(currentPosition, _cursor.X);
                        if (_cursor.X >= _roomStrips[_cursor.Y].MyRegion.Length)
                           _cursor.WarpTo(new Point(_roomStrips[_cursor.Y].MyRegion.Length - 1, _cursor.Y));
                        break;
                     }
               }
            }


            // Re-hover after every move so that _currentStrip and RoomEditor follow the cursor.
            RoomHover();
         }

         if (_roomSelected == false)
         {
            // In browse mode, only the first action found set is handled each pass; the music
            // change below is read independently.
            if (MyController.IsActionSet(PlayerActions.EditRoom))
               EditOrAddRoomHere();

            else if (MyController.IsActionSet(PlayerActions.EditSelectRoom))
            {
               // A room can only be picked up from a filled slot.
               if (RoomEditor.MyRoom != null)
               {
                  _roomSelected = true;
                  RefreshNeeded = true;
               }
            }
            else if (MyController.IsActionSet(PlayerActions.EditChangeVisualStyle))
            {
               CurrentRegion.NextTileSet();
               RoomHover();
            }
            else if (MyController.IsActionSet(PlayerActions.EditRenameRegion))
            {
               if (RenameRegionSelected != null)
                  RenameRegionSelected(this, null);               
            }

            var horizDir = MyController.AltCursor.GetNewDirectionPressed();
            if (horizDir == Directions.Left)
            {
               // Song IDs cycle from 1 to Songs.Credits and wrap at both ends: 1 minus one gives
               // 0, which becomes Credits, and Credits plus one becomes 1.
               CurrentRegion.SongID--;
               if (CurrentRegion.SongID < 1)
                  CurrentRegion.SongID = (int)Songs.Credits;
               RoomHover();
            }
            else if (horizDir == Directions.Right)
            {
               CurrentRegion.SongID++;
               if (CurrentRegion.SongID > (int)Songs.Credits)
                  CurrentRegion.SongID = 1;
               RoomHover();
            }
         }
         else
         {
            if (MyController.IsActionSet(PlayerActions.EditSelectRoom))
            {
               _roomSelected = false;
               RefreshNeeded = true;
            }
            else if (MyController.IsActionSet(PlayerActions.Delete))
            {
               // Removes the hovered entry from its region and passes the returned value to
               // DeleteRoom. It then returns to browse mode and re-hovers the changed strip.
               int roomPosition = CurrentRegion.RemoveRoomEntryAt(_cursor.X);
               MyWorld.DeleteRoom(roomPosition);
               _roomSelected = false;
               RoomHover();
            }
            else if (MyController.IsActionSet(PlayerActions.EditCopy))
            {
               // The duplicate gets ID -1 and is added to the hovered region at
               // CurrentRegionPosition. Selection then ends without a re-hover, so RoomEditor
               // keeps showing the original room.
               var clone = RoomEditor.MyRoom.Clone();
               clone.ID = -1;
               var newRoomID = MyWorld.AddRoom(clone, CurrentRegion.RegionType, CurrentRegionPosition);

               _roomSelected = false;
               RefreshNeeded = true;
            }
         }

         base.HandleInput();
      }

      public override void Update(GameTime gameTime)
      {
         // The control is drawn only while it alone holds focus, so it hides when another control
         // takes over.
         Visible = HasExclusiveFocus;

         // A picked-up room is framed by a steady outer border; browse mode shows a blinking
         // grabber.
         if (_roomSelected)
         {
            _cursor.Style = CursorStyles.OuterBorder;
            _cursor.BlinkOff = true;
         }
         else
         {
            _cursor.Style = CursorStyles.RoomGrabber;
            _cursor.BlinkOff = false;
         }

         base.Update(gameTime);
      }

      #region ICheatSheetProvider Members

      public bool Highlight
      {
         get { return _roomSelected; }
      }

      /// <summary>
      /// Switches to the room-selected sheet while a room is held.
      /// </summary>
      public CheatSheet CheatSheet
      {
         get { return _roomSelected ? _roomSelectedCheatSheet : _cheatSheet; }
      }

      /// <summary>
      /// Set by this control whenever cheat sheet text or the mode changes.
      /// </summary>
      public bool RefreshNeeded
      {
         get;
         set;
      }

      #endregion
   }
}
