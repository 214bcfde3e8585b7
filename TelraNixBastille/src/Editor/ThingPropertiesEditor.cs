/*
 * Edits the properties of one placed thing with the controller and mouse, and keeps a cheat sheet
 * in step with what can be changed. SetThingTemplate hands in the thing and its tile position,
 * which is turned into a pixel centre so that mouse drags can be read as directions from it. Each
 * HandleInput pass applies directional input, at most one button action and one alternate-cursor
 * change. If anything changed, it then rebuilds the cheat sheet and raises ThingModified. Story
 * tablet text is edited through the world editor's text entry and comes back through
 * SetKeyboardText, which raises StoryTabletTextChanged.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using TelraNix.Bastille.LevelData;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Bastille.Editor
{
   class ThingPropertiesEditor : Controls.Control, IKeyboardTextConsumer, ICheatSheetProvider
   {
      public event ThingEventHandler ThingModified;
      public event StoryTabletTextEventHandler StoryTabletTextChanged;

      /// <summary>
      /// The thing being edited; HandleInput changes this object's properties directly, so
      /// SetThingTemplate must run before HandleInput.
      /// </summary>
      private ThingDef _thingTemplate;
      /// <summary>
      /// Pixel centre of the thing's tile, used to read mouse direction.
      /// </summary>
      private int _mapX;
      private int _mapY;
      private bool _usingMouse;
      public RegionDef Region;

      private CheatSheet _cheatSheet = new CheatSheet();
      private CheatSheetElement _csDirectionRotation;
      private CheatSheetElement _csSpeed;
      private CheatSheetElement _csGroupID;
      private CheatSheetElement _csStyle;
      private CheatSheetElement _csSwitchMode;
      private CheatSheetElement _csTabletText;


      /// <summary>
      /// Tile coordinates become the pixel centre of a 16-pixel tile: tile (3, 5) gives (56, 88).
      /// </summary>
      public void SetThingTemplate(ThingDef thing, int mapX, int mapY, bool usingMouse)
      {
         _thingTemplate = thing;
         _mapX = mapX * 16 + 8;
         _mapY = mapY * 16 + 8;
         _usingMouse = usingMouse;
         RefreshCheatSheet();
      }

      #region IKeyboardTextConsumer Members

      /// <summary>
      /// Receives the text typed after the tablet text action and forwards it keyed by the thing's
      /// instance ID; the text is not stored here.
      /// </summary>
      public void SetKeyboardText(string text)
      {
         if (StoryTabletTextChanged != null)
            StoryTabletTextChanged(_thingTemplate.InstanceID, text);
      }

      #endregion

      public override void Initialize()
      {
         _csDirectionRotation = new CheatSheetElement();
         // The label and mapping of this element are set for each thing in RefreshCheatSheet.
         _csDirectionRotation.SetMappedAction(MyController.Cursor, false);
         _cheatSheet.AddElement(_csDirectionRotation);
         _csSpeed = new CheatSheetElement(MenuStrings.Speed);
         _csSpeed.SetMappedAction(PlayerActions.EditModifySpeed);
         _cheatSheet.AddElement(_csSpeed);
         _csGroupID = new CheatSheetElement(MenuStrings.PowerGroup);
         _csGroupID.SetMappedAction(MyController.AltCursor, true);
         _cheatSheet.AddElement(_csGroupID);
         _csStyle = new CheatSheetElement();
         _csStyle.SetMappedAction(PlayerActions.EditChangeVisualStyle);
         _cheatSheet.AddElement(_csStyle);
         _csSwitchMode = new CheatSheetElement(MenuStrings.SwitchMode);
         _csSwitchMode.SetMappedAction(PlayerActions.EditToggleSwitchMode);
         _cheatSheet.AddElement(_csSwitchMode);
         _csTabletText = new CheatSheetElement("Tablet text");
         // Tablet text uses the rename-region action.
         _csTabletText.SetMappedAction(PlayerActions.EditRenameRegion);
         _cheatSheet.AddElement(_csTabletText);
         var csBackToEditor = new CheatSheetElement(MenuStrings.BackToRoomEditor);
         csBackToEditor.SetMappedAction(PlayerActions.EditProperties);
         _cheatSheet.AddElement(csBackToEditor);
         base.Initialize();
      }

      /// <summary>
      /// Shows only the elements that the thing's properties support and fills in their current
      /// values. One element shows rotation, direction or instance ID, in that priority. Another
      /// shows power group or target stage. This matches the order in which HandleInput applies
      /// cursor and alternate-cursor input.
      /// </summary>
      private void RefreshCheatSheet()
      {
         RefreshNeeded = true;
         _cheatSheet.TitleText = MenuStrings.EditingThing;
         _cheatSheet.SubtitleText = _thingTemplate.GetName();

         _csDirectionRotation.Hidden = false;
         if (_thingTemplate.HasProperty(ThingProperties.Rotation))
         {
            _csDirectionRotation.UpperLine = MenuStrings.Rotation;
            _csDirectionRotation.SetMappedAction(MyController.Cursor, true);
            _csDirectionRotation.LowerLine = _thingTemplate.ActiveRotation.ToLocalizedString();
         }
         else if (_thingTemplate.HasProperty(ThingProperties.Direction))
         {
            _csDirectionRotation.UpperLine = MenuStrings.Direction;
            _csDirectionRotation.SetMappedAction(MyController.Cursor, false);
            _csDirectionRotation.LowerLine = _thingTemplate.Direction.ToLocalizedString();
         }
         else if (_thingTemplate.HasProperty(ThingProperties.InstanceID))
         {
            _csDirectionRotation.UpperLine = "Instance ID:";
            _csDirectionRotation.SetMappedAction(MyController.Cursor, true);
            _csDirectionRotation.LowerLine = _thingTemplate.InstanceID.ToString();
         }
         else
            _csDirectionRotation.Hidden = true;

         if (_thingTemplate.HasProperty(ThingProperties.MoveSpeed))
         {
            _csSpeed.LowerLine = _thingTemplate.MoveSpeed.ToLocalizedString();
            _csSpeed.Hidden = false;
         }
         else
            _csSpeed.Hidden = true;

         if (_thingTemplate.HasProperty(ThingProperties.GroupID))
         {
            _csGroupID.UpperLine = MenuStrings.PowerGroup;
            _csGroupID.LowerLine = _thingTemplate.GroupID.ToString();
            _csGroupID.Hidden = false;
         }
         else if (_thingTemplate.HasProperty(ThingProperties.RegionType))
         {
            _csGroupID.UpperLine = MenuStrings.ToStage;
            _csGroupID.LowerLine = _thingTemplate.RegionType.ToString();
            _csGroupID.Hidden = false;
         }
         else
            _csGroupID.Hidden = true;

         if (_thingTemplate.HasProperty(ThingProperties.StyleIndex))
         {
            // Region entrances use the style index as the number of stages that must be cleared to
            // open them.
            if (_thingTemplate.ThingType == ThingTypes.RegionEntrance)
            {
               _csStyle.UpperLine = MenuStrings.RequiredToOpen;
               _csStyle.LowerLine = _thingTemplate.StyleIndex + " " + MenuStrings.StagesCleared;
            }
            else
            {
               _csStyle.UpperLine = MenuStrings.Style;
               _csStyle.LowerLine = ((GadgetStyles)_thingTemplate.StyleIndex).ToLocalizedString();
            }
            _csStyle.Hidden = false;
         }
         else
            _csStyle.Hidden = true;

         if (_thingTemplate.HasProperty(ThingProperties.SwitchMode))
         {
            _csSwitchMode.LowerLine = _thingTemplate.SwitchMode.ToLocalizedString();
            _csSwitchMode.Hidden = false;
         }
         else
            _csSwitchMode.Hidden = true;

         _csTabletText.Hidden = !_thingTemplate.HasProperty(ThingProperties.InstanceID);
      }

      /// <summary>
      /// Returns true when a rotation or direction was changed. A newly pressed cursor direction
      /// overrides a held left-click drag. With rotation, only left and right count
      /// (counterclockwise and clockwise), and up or down change nothing. With direction, any
      /// direction is taken as it is.
      /// </summary>
      private bool HandleDirectionalInput()
      {
         Directions mouseDir = GetMouseDirectionRelativeToMapPosition();
         Directions newDir = MyController.Cursor.GetNewDirectionPressed();

         Directions applicableDir = Directions.None;
         if (MyController.MouseCursor.LeftClickHeld)
            applicableDir = mouseDir;
         if (newDir != Directions.None)
            applicableDir = newDir;

         if (applicableDir == Directions.None)
            return false;

         if (_thingTemplate.HasProperty(ThingProperties.Rotation))
         {
            RotationDirections rotationChange = RotationDirections.None;
            if (applicableDir == Directions.Left)
               rotationChange = RotationDirections.Counterclockwise;
            else if (applicableDir == Directions.Right)
               rotationChange = RotationDirections.Clockwise;

            if (rotationChange != RotationDirections.None)
            {
               _thingTemplate.ActiveRotation = rotationChange;
               return true;
            }
         }
         else if (_thingTemplate.HasProperty(ThingProperties.Direction))
         {
            _thingTemplate.Direction = applicableDir;
            return true;
         }

         return false;
      }

      /// <summary>
      /// Picks the dominant axis of the offset from the thing's centre, with ties going vertical,
      /// then requires more than 8 pixels along that axis. Example: with centre (56, 56), mouse
      /// (70, 50) gives offsets 14 and -6, so the axis is horizontal and 14 &gt; 8 gives Right;
      /// mouse (60, 50) gives None.
      /// </summary>
      private Directions GetMouseDirectionRelativeToMapPosition()
      {
         int xDiff = MyController.MouseCursor.X - _mapX;
         int yDiff = MyController.MouseCursor.Y - _mapY;
         const int deadzone = 8;

         var axis = Math.Abs(xDiff) <= Math.Abs(yDiff) ? MovementAxis.Vertical : MovementAxis.Horizontal;
         if (axis == MovementAxis.Horizontal)
         {
            if (xDiff > deadzone)
               return Directions.Right;
            if (xDiff < -deadzone)
               return Directions.Left;
         }
         else
         {
            if (yDiff > deadzone)
               return Directions.Down;
            if (yDiff < -deadzone)
               return Directions.Up;
         }
         return Directions.None;
      }

      public override void HandleInput()
      {
         bool inputNeedsRefresh = HandleDirectionalInput();

         // Only the first of these actions found set is handled each pass.
         if (MyController.IsActionSet(PlayerActions.EditModifySpeed))
         {
            if (_thingTemplate.HasProperty(ThingProperties.MoveSpeed))
            {
               // Cycles through the speeds, wrapping from past VeryFast back to Slow.
               _thingTemplate.MoveSpeed++;
               if (_thingTemplate.MoveSpeed > MoveSpeeds.VeryFast)
                  _thingTemplate.MoveSpeed = MoveSpeeds.Slow;

               inputNeedsRefresh = true;
            }
         }
         else if (MyController.IsActionSet(PlayerActions.EditToggleSwitchMode))
         {
            if (_thingTemplate.HasProperty(ThingProperties.SwitchMode))
            {
               _thingTemplate.ToggleSwitchMode();
               inputNeedsRefresh = true;
            }
         }
         else if (MyController.IsActionSet(PlayerActions.EditChangeVisualStyle))
         {
            // Runs for things with either a style index or a group ID; the index wraps to 0 once
            // it passes MaxStyleAllowed.
            if (_thingTemplate.HasProperty(ThingProperties.StyleIndex) ||
               _thingTemplate.HasProperty(ThingProperties.GroupID))
            {
               _thingTemplate.StyleIndex++;
               if (_thingTemplate.StyleIndex > _thingTemplate.MaxStyleAllowed)
                  _thingTemplate.StyleIndex = 0;

               inputNeedsRefresh = true;
            }
         }
         else if (MyController.IsActionSet(PlayerActions.EditProperties))
            Close();
         else if (MyController.IsActionSet(PlayerActions.EditRenameRegion) && _thingTemplate.HasProperty(ThingProperties.InstanceID))
         {
            // Opens text entry with the thing's current story text; the result comes back through
            // SetKeyboardText.
            var editor = SceneManager.WorldEditorInstance;
            editor.EnterText(this, "Tablet text", editor.MyWorld.GetStoryText(_thingTemplate.InstanceID));
         }

         // Left and right on the alternate cursor change one value per thing, checked in the order
         // group ID, target stage, instance ID. Each value wraps at both ends: group ID from 0 to
         // GroupIDMax, and stages from Intro to FinalStage.
         if (_thingTemplate.HasProperty(ThingProperties.GroupID))
         {
            Directions ac = MyController.AltCursor.InputNewX;
            if (ac == Directions.Right)
            {
               if (++_thingTemplate.GroupID > Constants.GroupIDMax)
                  _thingTemplate.GroupID = 0;

               inputNeedsRefresh = true;
            }
            else if (ac == Directions.Left)
            {
               if (--_thingTemplate.GroupID < 0)
                  _thingTemplate.GroupID = Constants.GroupIDMax;

               inputNeedsRefresh = true;
            }
         }
         else if (_thingTemplate.HasProperty(ThingProperties.RegionType))
         {
            Directions ac = MyController.AltCursor.InputNewX;
            if (ac == Directions.Right)
            {
               if (++_thingTemplate.RegionType > RegionTypes.FinalStage)
                  _thingTemplate.RegionType = RegionTypes.Intro;

               inputNeedsRefresh = true;
            }
            else if (ac == Directions.Left)
            {
               if (--_thingTemplate.RegionType < RegionTypes.Intro)
                  _thingTemplate.RegionType = RegionTypes.FinalStage;

               inputNeedsRefresh = true;
            }
         }
         else if (_thingTemplate.HasProperty(ThingProperties.InstanceID))
         {
            // Instance IDs wrap within 0 to 99; this branch reads GetSmartDirection rather than
            // the InputNewX used above.
            Directions ac = MyController.AltCursor.GetSmartDirection();
            if (ac == Directions.Right)
            {
               if (++_thingTemplate.InstanceID >= 100)
                  _thingTemplate.InstanceID = 0;

               inputNeedsRefresh = true;
            }
            else if (ac == Directions.Left)
            {
               if (--_thingTemplate.InstanceID < 0)
                  _thingTemplate.InstanceID = 99;

               inputNeedsRefresh = true;
            }
         }


         // Listeners are told of a change only after the cheat sheet shows the new values.
         if (inputNeedsRefresh)
         {
            RefreshCheatSheet();
            if (ThingModified != null)
               ThingModified(_thingTemplate);
         }
      }

      #region ICheatSheetProvider Members

      public CheatSheet CheatSheet
      {
         get { return _cheatSheet; }
      }

      public bool Highlight
      {
         // Always highlighted while shown.
         get { return true; }
      }

      public bool RefreshNeeded
      {
         get;
         set;
      }

      #endregion
   }
}
