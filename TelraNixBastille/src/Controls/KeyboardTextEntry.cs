/*
 * Collects typed characters from the game window's text input into a buffer and draws them in a
 * centered window under a header. Open sets the consumer, the header and the starting text.
 * Initialize must run first, so that the window exists and the text input handler is attached.
 * HandleInput passes the buffer to the consumer on OK, while Back closes without passing anything.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// A line of text typed on the keyboard (the window's text input): Backspace takes back a
    /// character, OK hands the text to its consumer, Back leaves it unchanged.
    /// </summary>
    public class KeyboardTextEntry : Control
    {
        private const int VisibleCharacters = 30;

        private readonly Window _window = new Window();
        private readonly StringBuilder _text = new StringBuilder();
        private IKeyboardTextConsumer _consumer;
        private string _headerText;

        public override void Initialize()
        {
            _window.SetSizeCentered(22, 4);
            AddChildControl(_window);
            HostGame.Window.TextInput += Window_TextInput;
            base.Initialize();
        }

        public void Open(IKeyboardTextConsumer consumer, string headerText, string text)
        {
            _consumer = consumer;
            _headerText = headerText;
            _text.Clear().Append(text);
            Focus();
        }

        public override void Close()
        {
            Visible = false;
            base.Close();
        }

        private void Window_TextInput(object sender, TextInputEventArgs e)
        {
            // Text input arrives whether or not this control is in use, so characters are dropped
            // unless it has exclusive focus.
            if (!HasExclusiveFocus)
                return;

            // Backspace removes the last character and does nothing on an empty buffer; other
            // control characters such as Enter or Tab are dropped.
            if (e.Key == Keys.Back)
            {
                if (_text.Length > 0)
                    _text.Length--;
            }
            else if (!char.IsControl(e.Character))
                _text.Append(e.Character);
        }

        public override void HandleInput()
        {
            if (MyController.IsActionSet(PlayerActions.OK))
            {
                _consumer.SetKeyboardText(_text.ToString());
                Close();
            }
            else if (MyController.IsActionSet(PlayerActions.Back))
                Close();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Only the last 30 characters are shown so the end of the text stays in view: 35
            // characters show characters 5 to 34. The underscore marks where the next character
            // goes.
            string shown = _text.Length > VisibleCharacters
                               ? _text.ToString(_text.Length - VisibleCharacters, VisibleCharacters)
                               : _text.ToString();
            int x = _window.TopLeftPosition.X + 16;
            int y = _window.TopLeftPosition.Y + 16;
            GraphicsProvider.DrawString(_headerText, Fonts.Vinque, x, y, false, Color.White, true);
            GraphicsProvider.DrawString(shown + "_", Fonts.Vinque, x, y + 16, false, Color.Yellow, true);
        }
    }
}
