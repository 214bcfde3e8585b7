/*
 * Word-wraps a text into lines, then reveals it one character per Update call. Draw shows only as
 * many characters as have been revealed, filling one line before the next. SetText restarts the
 * reveal, and ShowAllText jumps to the end.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// Types a text out one character a frame, wrapped to a width in characters, in the upper or
    /// lower half of the screen.
    /// </summary>
    public class TextAnimator : Control
    {
        private const int LineHeight = 12;

        private readonly List<string> _lines = new List<string>();
        private int _totalCharacters;
        private int _shownCharacters;
        private int _drawRow;

        public TextAnimator()
        {
            DrawColor = Color.White;
        }

        public Color DrawColor { get; set; }

        public bool IsAllTextShown
        {
            get { return _shownCharacters >= _totalCharacters; }
        }

        public bool IsTextAnimating
        {
            get { return Visible && !IsAllTextShown; }
        }

        /// <summary>
        /// Starts typing a text, wrapped at lineWidth characters; rows under 10 are the upper half.
        /// </summary>
        public void SetText(string text, int lineWidth, int drawRow)
        {
            _lines.Clear();
            var line = new StringBuilder();
            // A null text becomes one empty line, so it counts as fully shown at once. A word
            // starts a new line when a space plus the word would pass lineWidth: with width 10,
            // "the quick brown" gives "the quick" (9), then "brown", since 9 + 1 + 5 = 15. A word
            // longer than the width is kept whole on its own line.
            foreach (var word in (text ?? string.Empty).Split(' '))
            {
                if (line.Length > 0 && line.Length + 1 + word.Length > lineWidth)
                {
                    _lines.Add(line.ToString());
                    line.Clear();
                }
                if (line.Length > 0)
                    line.Append(' ');
                line.Append(word);
            }
            _lines.Add(line.ToString());

            // The count leaves out line breaks, so revealing moves straight from the end of one
            // line to the start of the next.
            _totalCharacters = 0;
            foreach (var l in _lines)
                _totalCharacters += l.Length;
            _shownCharacters = 0;
            _drawRow = drawRow;
        }

        public void ShowAllText()
        {
            _shownCharacters = _totalCharacters;
        }

        public override void Update(GameTime gameTime)
        {
            if (_shownCharacters < _totalCharacters)
                _shownCharacters++;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Rows under 10 draw 32 pixels above the control's corner; other rows draw 80 pixels
            // below it.
            int y = TopLeftPosition.Y + (_drawRow < 10 ? -32 : 80);
            int remaining = _shownCharacters;
            foreach (var line in _lines)
            {
                if (remaining <= 0)
                    break;
                string shown = line.Length <= remaining ? line : line.Substring(0, remaining);
                GraphicsProvider.DrawString(shown, Fonts.Vinque, TopLeftPosition.X, y, true, DrawColor, false);
                // Each line uses up its length from the shown count: with lines of 9 and 5 and 12
                // characters shown, the first line is drawn whole and the second shows "bro".
                remaining -= line.Length;
                y += LineHeight;
            }
            base.Draw(gameTime);
        }
    }
}
