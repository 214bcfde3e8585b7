/*
 * Lets the user edit one room of a region on a tile grid: a cursor picks a cell, a selector picks
 * the thing to place, and a properties editor changes the thing under the cursor. Initialize must
 * run first because it creates the selector and properties editor, then SetRegion before SetRoom,
 * since SetRoom reads the region for the cheat-sheet title. Room data is read and written through
 * ThingAtCursor on the current layer, while a list of actors is kept in step with it for drawing.
 * HandleInput turns controller and mouse input into placing, copying, property editing or moving
 * the spawn point; Update sets cursor look, dimming and backdrop transparency from focus and
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.LevelData;

namespace TelraNix.Bastille.Editor
{
    internal partial class RoomEditor : Control, ICheatSheetProvider
    {
        /// <summary>
        /// Grid cursor measured in tile cells, bounded by XMax 22 and YMax 13; its Moved event
        /// refreshes the cheat-sheet lines.
        /// </summary>
        private Cursor Cursor;
        /// <summary>
        /// Update clears this whenever the editor has exclusive focus, so hiding only lasts while
        /// focus is elsewhere.
        /// </summary>
        public bool CursorHidden = false;
        public Color BackgroundColor;

        private readonly CheatSheet _cheatSheet = new CheatSheet();
        /// <summary>
        /// The selector sits directly below the room, at the room's pixel height.
        /// </summary>
        private readonly Point ThingSelectorPosition = new Point(0, Constants.RoomHeightInPixels);
        /// <summary>
        /// Actors added by TryAddThingHere carry their ThingDef in Tag, which RemoveThingAt casts
        /// back to find which layer an actor belongs to.
        /// </summary>
        private List<Actor> _actorsRepresentingRoom = new List<Actor>();
        /// <summary>
        /// Layer that ThingAtCursor reads and writes; it follows the background flag of the
        /// selected template.
        /// </summary>
        private RoomLayers _currentLayer;
        private Sprite _startPositionSprite;
        /// <summary>
        /// Set only once no key is held after gaining focus, so the press that brought focus here
        /// does not also draw or edit.
        /// </summary>
        private bool _readyForInput;
        /// <summary>
        /// Thing placed by the draw action; set by the selector, by copying the cell under the
        /// cursor, or by SetRoom.
        /// </summary>
        private ThingDef _thingTemplate;
        private ThingPropertiesEditor _thingPropertiesEditor;
        private ThingSelector ThingSelector;
        private RoomDef _myRoom;
        private RegionDef _myRegion;
        private Actor _editingActor;
        private CheatSheetElement _csAddThingHere;
        private CheatSheetElement _csEditProperties;
        private CheatSheetElement _csCopy;
        /// <summary>
        /// Cell where the current held draw last placed something, so holding the button does not
        /// re-place on the same cell every frame; MapPosition.Empty means no draw is in progress.
        /// </summary>
        private MapPosition _lastPositionAddedThisThing;

        public StageLayoutControl StageLayout { get; set; }
        public RoomDef MyRoom { get { return _myRoom; } }

        /// <summary>
        /// Pushes the region's tileset to GraphicsProvider, rebuilds the selector's choices for the
        /// region type and starts the region's song.
        /// </summary>
        public void SetRegion(RegionDef region)
        {
            _myRegion = region;
            _thingPropertiesEditor.Region = _myRegion;
            BackgroundColor = GraphicsProvider.GetBackgroundColorForTileset(_myRegion.TileSet);
            GraphicsProvider.TileSetID = (int)_myRegion.TileSet;
            ThingSelector.BuildActorsRepresentingThings(_myRegion.RegionType);
            ((Songs)_myRegion.SongID).Play();
        }

        public bool Darkened { get; set; }

        private static readonly Color Shade = new Color(32, 32, 32, 128);

        /// <summary>
        /// Child controls are created and added before base.Initialize; the selector position and
        /// the template and story-text events are wired after it.
        /// </summary>
        public override void Initialize()
        {
            _thingPropertiesEditor = new ThingPropertiesEditor();
            _thingPropertiesEditor.ThingModified += _propertiesEditor_ThingModified;
            _thingPropertiesEditor.Focused += _thingPropertiesEditor_Focused;
            _thingPropertiesEditor.Closed += _thingPropertiesEditor_Closed;
            AddChildControl(_thingPropertiesEditor);

            ThingSelector = new ThingSelector();
            AddChildControl(ThingSelector);

            // set up the cursor:
            Cursor = new Cursor();
            Cursor.XMax = 22;
            Cursor.YMax = 13;
            Cursor.Moved += _cursor_Moved;
            AddChildControl(Cursor);
            Width = Constants.RoomWidthInPixels;
            Height = Constants.RoomHeightInPixels;
            Focused += RoomEditor_Focused;
            base.Initialize();

            ThingSelector.TopLeftPosition = ThingSelectorPosition;
            ThingSelector.ThingTemplateChanged += _thingSelector_ThingTemplateChanged;
            _thingPropertiesEditor.StoryTabletTextChanged += _propertiesEditor_StoryTabletTextChanged;

            _startPositionSprite = GraphicsProvider.CreateParticle(new TileIndex(14, 3));

            // Cheat-sheet entries are added in this order; the last two are shared entries owned
            // by WorldEditor.
            CheatSheetElement csChangeThingToAdd = new CheatSheetElement(MenuStrings.ChangeThingToAdd);
            csChangeThingToAdd.SetMappedAction(MyController.AltCursor, false);
            _cheatSheet.AddElement(csChangeThingToAdd);

            _csAddThingHere = new CheatSheetElement();
            _csAddThingHere.SetMappedAction(PlayerActions.EditDrawHere);
            _cheatSheet.AddElement(_csAddThingHere);

            _csEditProperties = new CheatSheetElement(MenuStrings.EditProperties);
            _csEditProperties.SetMappedAction(PlayerActions.EditProperties);
            _cheatSheet.AddElement(_csEditProperties);

            _csCopy = new CheatSheetElement(MenuStrings.Copy);
            _csCopy.SetMappedAction(PlayerActions.EditCopy);
            _cheatSheet.AddElement(_csCopy);

            CheatSheetElement csSetStartPosition = new CheatSheetElement(MenuStrings.SetStartPosition);
            csSetStartPosition.SetMappedAction(PlayerActions.EditSetSpawnPoint);
            _cheatSheet.AddElement(csSetStartPosition);

            CheatSheetElement csBackToStageLayout = new CheatSheetElement(MenuStrings.BackToStageLayout);
            csBackToStageLayout.SetMappedAction(PlayerActions.EditorSwitchBetweenPanels);
            _cheatSheet.AddElement(csBackToStageLayout);

            _cheatSheet.AddElement(WorldEditor._csPlayLevel);
            _cheatSheet.AddElement(WorldEditor._csMainMenu);
        }

        /// <summary>
        /// The CheatSheet getter switches source with focus, so closing or focusing the properties
        /// editor must flag a refresh.
        /// </summary>
        private void _thingPropertiesEditor_Closed(object sender, EventArgs e)
        {
            RefreshNeeded = true;
        }

        private void _thingPropertiesEditor_Focused(object sender, EventArgs e)
        {
            RefreshNeeded = true;
        }

        /// <summary>
        /// Rebuilds the actor list from the room's stored things; with a null room the list stays
        /// empty and the title falls back to the region name alone.
        /// </summary>
        public void SetRoom(RoomDef room)
        {
            _myRoom = room;
            _actorsRepresentingRoom.Clear();
            if (_myRoom != null)
            {
                // The same list is passed for both targets, so everything the room produces lands
                // in the one collection that DrawActors draws.
                _myRoom.PopulateActorList(_actorsRepresentingRoom, _actorsRepresentingRoom, true);

                foreach (var actor in _actorsRepresentingRoom)
                {
                    SetActorEditorOverlay(actor);
                }

                // The template starts as whatever sits under the cursor, so drawing at once
                // repeats that thing.
                _thingTemplate = ThingAtCursor;
            }
            if (this.MyRoom != null)
            {
                // GetRoomPosition is shifted by one for display: position 0 in a region of length
                // 5 shows as "1 of 5".
                int roomPostion = _myRegion.GetRoomPosition(this.MyRoom.ID) + 1;
                _cheatSheet.TitleText = StageLayout.CurrentRegion.Name + " - " + roomPostion + " " + MenuStrings.Of + " " + _myRegion.Length;
                _cheatSheet.SubtitleText = MenuStrings.EditingRoomNumber + MyRoom.ID;
            }
            else
            {
                _cheatSheet.TitleText = StageLayout.CurrentRegion.Name;
                _cheatSheet.SubtitleText = "";
            }
            ThingSelector.Refresh();
        }


        /// <summary>
        /// Chooses a row-1 overlay tile from the pair of active and inactive rotations: active
        /// clockwise gives column 8, 11 or 14 for inactive clockwise, counterclockwise or other;
        /// active counterclockwise gives 9, 12 or 15; any other active rotation gives 10 or 13, and
        /// column 7 when neither rotation is clockwise or counterclockwise.
        /// </summary>
        private TileIndex GetRotationOverlay(ThingDef rotatingThing)
        {
            if (rotatingThing.ActiveRotation == RotationDirections.Clockwise)
            {
                if (rotatingThing.InactiveRotation == RotationDirections.Clockwise)
                {
                    return new TileIndex(8, 1);
                }
                else if (rotatingThing.InactiveRotation == RotationDirections.Counterclockwise)
                {
                    return new TileIndex(11, 1);
                }
                else
                {
                    return new TileIndex(14, 1);
                }
            }
            else if (rotatingThing.ActiveRotation == RotationDirections.Counterclockwise)
            {
                if (rotatingThing.InactiveRotation == RotationDirections.Clockwise)
                {
                    return new TileIndex(9, 1);
                }
                else if (rotatingThing.InactiveRotation == RotationDirections.Counterclockwise)
                {
                    return new TileIndex(12, 1);
                }
                else
                {
                    return new TileIndex(15, 1);
                }
            }
            else 
            {
                if (rotatingThing.InactiveRotation == RotationDirections.Clockwise)
                {
                    return new TileIndex(10, 1);
                }
                else if (rotatingThing.InactiveRotation == RotationDirections.Counterclockwise)
                {
                    return new TileIndex(13, 1);
                }
            }

            return new TileIndex(7, 1);
        }

        /// <summary>
        /// Rewrites the add, edit-properties and copy cheat-sheet lines for the thing now under the
        /// cursor; the edit entry is hidden when that thing has nothing to edit.
        /// </summary>
        private void _cursor_Moved(object sender, EventArgs e)
        {
            if (_myRoom != null)
            {
                // Concatenating Cursor uses its string form to show the cell.
                _csAddThingHere.UpperLine = MenuStrings.AddAt + " " + Cursor + ":";
                var previewActor = ThingAtCursor.CreateActor(Cursor.X, Cursor.Y);

                if (ThingAtCursor.HasPropertiesToEdit)
                {
                    _csEditProperties.LowerLine = ThingAtCursor.GetName();
                    _csEditProperties.LowerIcon = previewActor.Sprite;
                    _csEditProperties.Hidden = false;
                }
                else
                {
                    _csEditProperties.Hidden = true;
                }
                if (previewActor != null)
                {
                    _csCopy.LowerIcon = previewActor.Sprite;
                }
                else
                {
                    _csCopy.LowerIcon = null;
                }
                _csCopy.LowerLine = ThingAtCursor.GetName();
            }
            RefreshNeeded = true;
        }

        /// <summary>
        /// The properties editor hands back the edited thing, which is stored at the cursor and
        /// then rebuilt as an actor by TryAddThingHere.
        /// </summary>
        private void _propertiesEditor_ThingModified(ThingDef thing)
        {
            ThingAtCursor = thing;
            TryAddThingHere(ThingAtCursor);
        }

        /// <summary>
        /// Regaining focus refreshes the cheat-sheet lines and clears the last drawn cell, so the
        /// first draw lands even on the cell drawn before focus left.
        /// </summary>
        private void RoomEditor_Focused(object sender, EventArgs e)
        {
            _cursor_Moved(this, null);
            _lastPositionAddedThisThing = MapPosition.Empty;
            RefreshNeeded = true;
        }

        /// <summary>
        /// Reads and writes the room cell under the cursor on the current layer; callers must
        /// ensure _myRoom is not null.
        /// </summary>
        private ThingDef ThingAtCursor
        {
            get
            {
                return _myRoom.GetThing(_currentLayer, Cursor.X, Cursor.Y);
            }
            set
            {
                _myRoom.SetThing(_currentLayer, value, Cursor.X, Cursor.Y);
            }
        }

        /// <summary>
        /// Input is handled only with exclusive focus; the selector gets input first, then cursor
        /// movement, then at most one editing action per call.
        /// </summary>
        public override void HandleInput()
        {
            base.HandleInput();

            if (HasExclusiveFocus)
            {
                ThingSelector.HandleInput();

                if (!_readyForInput && (!MyController.AnyKeyPressed))
                {
                    _readyForInput = true;
                }
                if (_readyForInput)
                {
                    bool cursorWasMoved = Cursor.Move(MyController.Cursor.GetSmartDirection());

                    // The mouse only moves the cursor while over the room area; pixel coordinates
                    // divide by 16 into cells, so mouse (40, 70) warps to cell (2, 4).
                    if (MyController.MouseCursor.X < Width && MyController.MouseCursor.Y < Height)
                    {
                        if (MyController.MouseCursor.Moved)
                        {
                            Cursor.WarpTo(new Point(MyController.MouseCursor.X /
                                16,
                                MyController.MouseCursor.Y /
                                16));
                        }
                    }

                    bool makeThingHereNow = false;
                    // Releasing both the draw action and the left button ends the held draw,
                    // allowing the same cell to be drawn again.
                    if (!MyController.IsActionSet(PlayerActions.EditDrawHere) && !MyController.MouseCursor.LeftClickHeld)
                    {
                        _lastPositionAddedThisThing = MapPosition.Empty;
                    }

                    if (_myRoom != null)
                    {
                        // While held, a thing is placed only when the cursor reaches a cell other
                        // than the last one drawn.
                        if (_lastPositionAddedThisThing != MapPosition.FromPoint(Cursor.Position))
                        {
                            if (MyController.IsActionSet(PlayerActions.EditDrawHere))
                            {
                                makeThingHereNow = true;
                            }

                            if (MyController.MouseCursor.LeftClickHeld)
                            {
                                var cursor = new Point(MyController.MouseCursor.X, MyController.MouseCursor.Y);

                                // Left clicks count only inside this control's area, so clicks on
                                // the selector below do not draw.
                                if (MyArea.Contains(cursor))
                                {
                                    makeThingHereNow = true;
                                }
                            }
                        }

                    }

                    // The branches form a priority chain: drawing beats property editing, which
                    // beats copying, which beats setting the spawn point.
                    if (makeThingHereNow)
                    {
                        _lastPositionAddedThisThing = MapPosition.FromPoint(Cursor.Position);
                        TryAddThingHere(_thingTemplate);
                    }
                    else if (MyController.IsActionSet(PlayerActions.EditProperties) && _myRoom != null && ThingAtCursor.HasPropertiesToEdit)
                    {
                        _thingPropertiesEditor.SetThingTemplate(ThingAtCursor, Cursor.X, Cursor.Y, false);
                        _thingPropertiesEditor.Focus();
                    }
                    else if ((MyController.IsActionSet(PlayerActions.EditCopy) || MyController.MouseCursor.RightClickNew) && _myRoom != null)
                    {
                        // Copy takes the thing under the cursor as the new template and tells both
                        // the cheat sheet and the selector about it.
                        _thingTemplate = ThingAtCursor;
                        OnThingTemplateChanged();
                        ThingSelector.NotifyThingTemplateChanged(_thingTemplate);
                    }
                    else if (MyController.IsActionSet(PlayerActions.EditSetSpawnPoint))
                    {
                        if (_myRoom != null)
                        {
                            // The start position is stored in cells; Update scales it by 16 to
                            // place the start marker.
                            _myRoom.StartPosition = Cursor.Position;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the actor at the given cell on the current layer and empties that cell in the room
        /// data.
        /// </summary>
        private void RemoveThingAt(Microsoft.Xna.Framework.Point gridPosition)
        {
            Actor targetedActor = null;

            foreach (var actor in _actorsRepresentingRoom)
            {
                if (actor.StartingGridPosition == gridPosition)
                {
                    // The XOR is true when the actor's background flag matches the layer: a
                    // background thing while editing Backdrop, or a non-background thing on any
                    // other layer; if several match, the last one is removed.
                    if ((((ThingDef)actor.Tag).IsBackgroundThing) ^ (_currentLayer != RoomLayers.Backdrop))
                    {
                        targetedActor = actor;
                    }
                }
            }
            if (targetedActor != null)
            {
                _actorsRepresentingRoom.Remove(targetedActor);
            }
            // The cell is emptied even when no actor matched.
            ThingAtCursor = ThingDef.Emptiness;
        }

        /// <summary>
        /// Replaces whatever is at the cursor on the current layer with the given thing and returns
        /// its new actor, or null when the thing creates no actor.
        /// </summary>
        private Actor TryAddThingHere(ThingDef thing)
        {
            RemoveThingAt(Cursor.Position);

            ThingAtCursor = thing;
            var newActor = ThingAtCursor.CreateActor(Cursor.X, Cursor.Y);

            if (newActor != null)
            {
                // Tag lets RemoveThingAt later tell which layer this actor occupies.
                newActor.Tag = thing;
                _actorsRepresentingRoom.Add(newActor);
                SetActorEditorOverlay(newActor);
            }

            // Refreshes the cheat-sheet lines because the thing under the cursor changed.
            _cursor_Moved(this, null);
            return newActor;
        }

        public override void Update(GameTime gameTime)
        {
            // An orange cursor marks editing on a layer other than Main.
            if (_currentLayer != RoomLayers.Main)
            {
                Cursor.DrawColor = Color.Orange;
            }
            else
            {
                Cursor.DrawColor = Color.White;
            }

            Cursor.Visible = (!CursorHidden) && (_myRoom != null);

            if (HasExclusiveFocus)
            {
                CursorHidden = false;
                Cursor.BlinkOff = false;
                Cursor.Style = CursorStyles.SolidSquare;
                ThingSelector.ShowCursor();
                ThingSelector.Visible = true;
                Darkened = false;
            }
            else
            {
                // Without focus the cursor blinks as an outline, the selector hides, the room is
                // shaded and input readiness resets until keys are released again.
                Cursor.BlinkOff = true;
                Cursor.Style = CursorStyles.OuterBorder;
                _readyForInput = false;
                ThingSelector.HideCursor();
                ThingSelector.Visible = false;
                Darkened = true;
            }

            if (_myRoom != null)
            {
                // Cells become pixels by times 16; the marker flips when its x is 184 or more, so
                // start X 12 (192 px) flips and X 11 (176 px) does not.
                _startPositionSprite.DrawPosition = new Point(_myRoom.StartPosition.X * 16,
                    _myRoom.StartPosition.Y * 16);
                var xPosition = _startPositionSprite.DrawPosition.X;
                if (xPosition >= 184)
                {
                    _startPositionSprite.SpriteEffect = SpriteEffects.FlipHorizontally;
                }
                else
                {
                    _startPositionSprite.SpriteEffect = SpriteEffects.None;
                }

                // While the focused editor works on the Backdrop layer, sprites at or below
                // EnvironmentForeground fade to 0.1 alpha and editor overlays hide, leaving
                // backdrop edits easier to see; otherwise all stay opaque with overlays shown.
                float backdropAlpha = 1.0f;
                bool showOverlay = true;
                if (HasExclusiveFocus)
                {
                    if (_currentLayer == RoomLayers.Backdrop)
                    {
                        backdropAlpha = 0.1f;
                        showOverlay = false;
                    }
                }

                foreach (var actor in _actorsRepresentingRoom)
                {
                    if (actor.Sprite.Layer <= SpriteLayers.EnvironmentForeground)
                    {
                        actor.Sprite.SetAlpha(backdropAlpha);
                    }

                    actor.ShowEditorOverlay = showOverlay;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws every room actor, then the start-position marker.
        /// </summary>
        public void DrawActors()
        {
            foreach (var actor in _actorsRepresentingRoom)
            {
                actor.Draw();
            }

            _startPositionSprite.Draw();
        }

        public override void Draw(GameTime gameTime)
        {
            // The background fill is drawn on the most distant layer and the shade on ActionFader,
            // so the shade lies over the room when the editor is unfocused.
            GraphicsProvider.DrawSolidRectangle(MyArea, BackgroundColor,
                SpriteLayers.DistantBackground);

            if (MyRoom != null)
            {
                if (_thingPropertiesEditor.HasFocus)
                {
                    if (_editingActor != null)
                    {
                        _editingActor.Draw();
                    }
                }
                if (Darkened)
                {
                    GraphicsProvider.DrawSolidRectangle(MyArea, Shade,
                         SpriteLayers.ActionFader);
                }
                DrawActors();
            }

            base.Draw(gameTime);
        }

        #region ICheatSheetProvider Members

        /// <summary>
        /// With exclusive focus the editor shows its own sheet; otherwise the properties editor's
        /// sheet is shown.
        /// </summary>
        public CheatSheet CheatSheet
        {
            get
            {
                if (HasExclusiveFocus)
                {
                    return _cheatSheet;
                }
                else
                {
                    return _thingPropertiesEditor.CheatSheet;
                }
            }
        }

        public bool Highlight { get { return !HasExclusiveFocus; } }

        public bool RefreshNeeded { get; set; }

        #endregion

        /// <summary>
        /// Updates the add entry's icon and label for the current template; the icon is null when
        /// the template creates no actor.
        /// </summary>
        private void OnThingTemplateChanged()
        {
            var previewActor = _thingTemplate.CreateActor(Cursor.X, Cursor.Y);
            Sprite sprite = null;
            if (previewActor != null)
            {
                sprite = previewActor.Sprite;
            }
            _csAddThingHere.LowerIcon = sprite;
            _csAddThingHere.LowerLine = _thingTemplate.GetName();
        }

        /// <summary>
        /// Switches the editing layer to match the new template: background things go to Backdrop,
        /// everything else to Main.
        /// </summary>
        private void _thingSelector_ThingTemplateChanged(object sender, EventArgs e)
        {
            _thingTemplate = ThingSelector.ThingTemplate;
            OnThingTemplateChanged();

            if (_thingTemplate.IsBackgroundThing)
            {
                _currentLayer = RoomLayers.Backdrop;
            }
            else
            {
                _currentLayer = RoomLayers.Main;
            }
        }
    }
}
