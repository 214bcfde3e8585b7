/*
 * Shows a story text on a black screen while its song plays: the text fades in, holds, then fades
 * out. ShowIntroText loads the text, arms the fade-in and starts the song, but the control stays
 * hidden and disabled until something such as Focus turns it on. Each Update turns the stage and
 * the frame countdown into an opacity for the text animator. HandleInput moves the stages on, and
 * Draw fills the room black beneath the text.
 */
using Microsoft.Xna.Framework;
using TelraNix.Bastille.Controls;

namespace TelraNix.Bastille.Action
{
    /// <summary>
    /// Shows a story text alone on a black screen to its song: it fades in, stays until the
    /// player presses OK or Jump, fades out and closes.
    /// </summary>
    class FullscreenStoryViewer : Control
    {
        private enum Stages { FadingIn, Showing, FadingOut }

        private readonly TextAnimator _textAnimator = new TextAnimator();
        private Stages _stage;
        private int _fadeInTime;
        private int _fadeOutTime;
        private int _timer;

        public FullscreenStoryViewer()
        {
            Visible = false;
            Enabled = false;
            _textAnimator.TopLeftPosition = new Point(32, 112);
            AddChildControl(_textAnimator);
        }

        public void ShowIntroText(string text, int fadeInTime, int fadeOutTime, Songs song)
        {
            _textAnimator.SetText(text, 38, 0);
            _fadeInTime = fadeInTime;
            _fadeOutTime = fadeOutTime;
            // Starting at the full fade-in time makes the first frame's opacity 0.
            _timer = fadeInTime;
            _stage = Stages.FadingIn;
            song.Play();
        }

        public override void HandleInput()
        {
            // Presses are ignored during the fade-out, so it cannot restart.
            if (_stage != Stages.FadingOut &&
                (MyController.IsActionSet(PlayerActions.OK) || MyController.IsActionSet(PlayerActions.Jump)))
            {
                // The first press reveals the rest of the text; only a press after that starts the
                // fade-out.
                if (!_textAnimator.IsAllTextShown)
                    _textAnimator.ShowAllText();
                else
                {
                    _stage = Stages.FadingOut;
                    _timer = _fadeOutTime;
                }
            }
            base.HandleInput();
        }

        public override void Update(GameTime gameTime)
        {
            float level = 1f;
            if (_stage == Stages.FadingIn)
            {
                // With a 30-frame fade-in, the opacity goes 0, 1/30, … 29/30, then the stage
                // becomes Showing.
                level = 1f - (float)_timer / _fadeInTime;
                if (--_timer <= 0)
                    _stage = Stages.Showing;
            }
            else if (_stage == Stages.FadingOut)
            {
                // With a 20-frame fade-out, the opacity goes 1, 0.95, … 0.05, then the viewer
                // closes.
                level = (float)_timer / _fadeOutTime;
                if (--_timer <= 0)
                {
                    Visible = false;
                    Enabled = false;
                    Close();
                }
            }
            // Multiplying White scales every channel, alpha included, which is how the text fades.
            _textAnimator.DrawColor = Color.White * level;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsProvider.DrawSolidRectangle(new Rectangle(0, 0, Constants.RoomWidthInPixels, Constants.RoomHeightInPixels),
                                                Color.Black, SpriteLayers.UIBackdrop);
            base.Draw(gameTime);
        }
    }
}
