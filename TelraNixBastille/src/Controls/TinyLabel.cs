using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// A line of text in the tiny font at the control's position.
    /// </summary>
    public class TinyLabel : Control
    {
        public string Text { get; set; }

        public override void Draw(GameTime gameTime)
        {
            // Always white. The control's area size plays no part in drawing.
            GraphicsProvider.DrawTinyString(Text, TopLeftPosition.X, TopLeftPosition.Y, Color.White);
            base.Draw(gameTime);
        }
    }
}
