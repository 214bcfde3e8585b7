using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TelraNix.Bastille.Input;

namespace TelraNix.Bastille.Editor
{
    /// <summary>
    /// The editor's panel of which key does what: a title, a subtitle and a list of elements.
    /// </summary>
    public class CheatSheet
    {
        private readonly List<CheatSheetElement> _elements = new List<CheatSheetElement>();

        public string TitleText { get; set; }

        public string SubtitleText { get; set; }

        public void AddElement(CheatSheetElement element)
        {
            _elements.Add(element);
        }

        /// <summary>
        /// Draws the sheet down a column from the top left corner of an area.
        /// </summary>
        public void Draw(IGraphicsService graphics, EntityController controller, Rectangle area)
        {
            // Text starts 4 pixels in from the area's corner. The title takes 10 pixel rows and
            // the subtitle 12 before the first element.
            int x = area.X + 4;
            int y = area.Y + 4;
            graphics.DrawString(TitleText, Fonts.Vinque, x, y, true, Color.Gold, false);
            y += 10;
            graphics.DrawTinyString(SubtitleText, x, y, Color.LightBlue);
            y += 12;

            foreach (var element in _elements)
            {
                // A hidden element takes no space, so the rows after it move up.
                if (element.Hidden)
                    continue;
                graphics.DrawTinyString(element.GetKeyName(controller) + " " + element.UpperLine, x, y, Color.White);
                y += 8;
                // A second row is drawn only when there is text or an icon. With an icon it is 18
                // pixels tall and the text sits 20 pixels in to clear the icon; without one it is
                // 10 tall with an 8 pixel indent.
                if (!string.IsNullOrEmpty(element.LowerLine) || element.LowerIcon != null)
                {
                    if (element.LowerIcon != null)
                    {
                        element.LowerIcon.DrawPosition = new Point(x, y);
                        element.LowerIcon.Layer = SpriteLayers.UIGraphics;
                        element.LowerIcon.Draw();
                    }
                    graphics.DrawTinyString(element.LowerLine, element.LowerIcon != null ? x + 20 : x + 8, y + 4, Color.Gray);
                    y += element.LowerIcon != null ? 18 : 10;
                }
            }
        }
    }

    /// <summary>
    /// One entry of a cheat sheet: a label, a value or icon, and the keys it is bound to.
    /// </summary>
    public class CheatSheetElement
    {
        private PlayerActions _action;
        private DirectionalPad _pad;
        private bool _leftRightOnly;

        public CheatSheetElement()
        {
        }

        public CheatSheetElement(string upperLine)
        {
            UpperLine = upperLine;
        }

        public string UpperLine { get; set; }

        public string LowerLine { get; set; }

        public Sprite LowerIcon { get; set; }

        public bool Hidden { get; set; }

        public void SetMappedAction(PlayerActions action)
        {
            _action = action;
            // Clearing the pad lets this action show, because GetKeyName checks the pad first.
            _pad = null;
        }

        /// <summary>
        /// Bound to the arrows of a pad; leftRightOnly for values cycled with left and right.
        /// </summary>
        public void SetMappedAction(DirectionalPad pad, bool leftRightOnly)
        {
            // A pad overrides any action set earlier, because GetKeyName checks the pad before the
            // action.
            _pad = pad;
            _leftRightOnly = leftRightOnly;
        }

        internal string GetKeyName(EntityController controller)
        {
            if (_pad != null)
                return _leftRightOnly ? "[<>]" : "[<>^v]";
            // An element with no action gets no key label, so its line begins with a space.
            if (_action == PlayerActions.Nothing)
                return string.Empty;
            return "[" + controller.GetKeyMappedToAction(_action).GetShortName() + "]";
        }
    }
}
