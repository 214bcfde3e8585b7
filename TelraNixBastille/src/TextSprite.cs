/*
 * Draws one string through the shared sprite batch, with an optional drop shadow, a fade that runs
 * in, holds and runs out, and a shrinking zoom-in effect. The graphics provider scrubs the text
 * when it is assigned, and the position helpers either convert 8-pixel cell coordinates or centre
 * the text on screen. Fade, FadeOut and AutoZoom only arm timers. Update must run once per tick to
 * advance them, and Draw reads the resulting stage and zoom scale to pick the colour, scale and
 * position. Draw skips empty or hidden text and the fully faded-out stage.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace TelraNix.Bastille
{
    public class TextSprite
    {
        #region Fields
        private readonly GraphicsProvider GraphicsProvider;
        public SpriteLayers Layer;

        public bool Shadowed;
        public readonly SpriteFont Font;

        /// <summary>
        /// Zoom state: _autoZoomTime is the full length set by AutoZoom, and _autoZoomTimer counts
        /// it down in Update. The flag stays set until Reset.
        /// </summary>
        private bool _autoZooming;
        private int _autoZoomTime;
        private int _autoZoomTimer;

        /// <summary>
        /// Fade state machine: _fadeTimer counts down the current stage's length, moving from
        /// FadingIn to FullyFadedIn (the hold), then to FadingOut and finally FullyFadedOut.
        /// </summary>
        private FaderStages _faderStage;
        private int _fadeTimer;
        private string _text = string.Empty;

        /// <summary>
        /// Stage lengths in Update ticks. Fade and FadeOut overwrite them, and ActualColor divides
        /// by the in and out lengths.
        /// </summary>
        private int FadeInTime = 60;
        private int HoldOnFullTime;

        public bool IsVisible = true;
        private int FadeOutTime = 60;
        public Color DrawColor = Color.White;
        #endregion

        public TextSprite(GraphicsProvider graphicsProvider, SpriteFont font)
        {
            Font = font;
            GraphicsProvider = graphicsProvider;
            GraphicsProvider.SpriteBatch = GraphicsProvider.SpriteBatch;
        }

        /// <summary>
        /// Text to display.
        /// </summary>
        public string Text
        {
            get { return _text; }

            set
            {
                // Scrub the text at property assignment, because there's
                // more than one of these classes out there and some
                // of them (Menu) might not be updating and scrubbing
                // the text if you just do it during drawing, as well.
                _text = GraphicsProvider.ScrubText(value);
            }
        }

        /// <summary>
        /// Use the position property to specify where the text should go in pixels.
        /// </summary>
        public Point DrawPosition { get; set; }

        public void SetPosition(int subTileRow, int subTileColumn)
        {
            // Each unit is an 8-pixel cell, so (3, 5) gives pixel (24, 40); the first argument
            // becomes X.
            DrawPosition = new Point(subTileRow*8, subTileColumn*8);
        }

        /// <summary>
        /// Use the Center methods to position the text in any row, horizontally centered on the screen.
        /// </summary>
        /// <param name="subTileRow"></param>
        public void Center(int subTileRow, int columns)
        {
            // Centres a block of the given number of 8-pixel columns regardless of the text: 10
            // columns on a 320-pixel screen gives x = (320 - 80) / 2 = 120.
            int yPos = subTileRow*8;

            int pixelsInLetters = GraphicsProvider.WidthInPixels - (columns*8);
            int xPos = pixelsInLetters/2;

            DrawPosition = new Point(xPos, yPos);
        }

        public void Center(int subTileRow)
        {
            // Measures the current text, so set Text before calling. Text wider than the screen
            // gives a negative x.
            int textWidth = (int) Font.MeasureString(_text).X;

            int screenWidth = GraphicsProvider.WidthInPixels;

            int pixelsInLetters = screenWidth - textWidth;
            int xPos = pixelsInLetters/2;

            int yPos = subTileRow*8;

            DrawPosition = new Point(xPos, yPos);
        }

        public void Reset()
        {
            // Leaves the text undrawn until Fade or FadeFull is called again; the fade lengths and
            // the text are kept.
            _faderStage = FaderStages.FullyFadedOut;
            _autoZooming = false;
            _autoZoomTimer = 0;
            _fadeTimer = 0;
        }

        /// <summary>
        /// After calling this, call Update every tick, else it won't work.
        /// </summary>
        /// <param name="frames"></param>
        public void AutoZoom(int frames)
        {
            // Zero is rejected because Draw divides by this length.
            if (frames <= 0)
            {
                throw new ArgumentException("Cannot be zero or lower", "frames");
            }

            _autoZoomTime = frames;
            _autoZoomTimer = _autoZoomTime;
            _autoZooming = true;
        }

        public void FadeFull()
        {
            // The timer is left as it is, so Update counts the hold down from whatever _fadeTimer
            // holds and then starts fading out.
            _faderStage = FaderStages.FullyFadedIn;
        }

        public void Fade(int fadeInTime, int holdTime, int fadeOutTime)
        {
            FadeInTime = fadeInTime;
            HoldOnFullTime = holdTime;
            FadeOutTime = fadeOutTime;

            // With no fade-in the hold starts at once, which also keeps ActualColor from dividing
            // by a zero fade-in length.
            if (fadeInTime > 0)
            {
                //Fade in!
                _faderStage = FaderStages.FadingIn;
                _fadeTimer = FadeInTime;
            }
            else
            {
                //Skip straight to holding on full, saves time.
                _faderStage = FaderStages.FullyFadedIn;
                _fadeTimer = HoldOnFullTime;
            }
        }

        public void FadeOut(int frames)
        {
            FadeOutTime = frames;
            _faderStage = FaderStages.FadingOut;
            _fadeTimer = FadeOutTime;
        }

        public void Update()
        {
            // Update the zoom out stuff
            if ((_autoZoomTimer -= 1) < 0)
            {
                _autoZoomTimer = 0;
            }


            // Update the fading-in/out stuff.
            switch (_faderStage)
            {
                // Each stage lasts one tick longer than its length, because the switch happens
                // when the timer goes below zero: a 60-tick fade counts 60 down to 0 and switches
                // on the 61st Update.
                case FaderStages.FadingOut:
                    // Fading out? Reduce the timer, and if it reaches zero, stop.
                    if ((_fadeTimer -= 1) < 0)
                    {
                        _faderStage = FaderStages.FullyFadedOut;
                        _fadeTimer = 0;
                    }
                    break;

                case FaderStages.FadingIn:
                    // Fading in? Reduce the timer, and if it reaches zero switch to fully faded in
                    if ((_fadeTimer -= 1) < 0)
                    {
                        // The hold then counts down in the FullyFadedIn case below.
                        _fadeTimer = HoldOnFullTime;
                        _faderStage = FaderStages.FullyFadedIn;
                    }
                    break;

                case FaderStages.FullyFadedOut:
                    break;

                case FaderStages.FullyFadedIn:
                    // A hold of 0 lasts one tick before fading out begins.
                    if ((_fadeTimer -= 1) < 0)
                    {
                        _fadeTimer = FadeOutTime;
                        _faderStage = FaderStages.FadingOut;
                    }
                    break;
            }
        }

        /// <summary>
        /// Fading scales RGB toward black and leaves alpha at 1, so the text darkens rather than
        /// turning transparent.
        /// </summary>
        private Color ActualColor
        {
            get
            {
                switch (_faderStage)
                {
                    case FaderStages.FullyFadedIn:
                        return DrawColor;

                    case FaderStages.FadingIn:
                    {
                        // Rises from 0 to 1 as the timer falls, so timer 30 of 60 gives half
                        // brightness.
                        var percentFadedIn = 1.0f - (float) _fadeTimer/(float) FadeInTime;

                        var r = ((DrawColor.R/255f)*percentFadedIn);
                        var g = ((DrawColor.G/255f)*percentFadedIn);
                        var b = ((DrawColor.B/255f)*percentFadedIn);

                        return new Color(r, g, b, 1.0f);
                    }

                    case FaderStages.FullyFadedOut:
                        return Color.Black;

                    case FaderStages.FadingOut:
                    {
                        // Falls from 1 to 0 with the timer, the reverse of the fade-in.
                        var percentFadedIn = (float) _fadeTimer/(float) FadeOutTime;
                        var r = ((DrawColor.R/255f)*percentFadedIn);
                        var g = ((DrawColor.G/255f)*percentFadedIn);
                        var b = ((DrawColor.B/255f)*percentFadedIn);

                        return new Color(r, g, b, 1.0f);
                    }

                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        public void Draw()
        {
            if (Text == null || Text == string.Empty || !IsVisible)
            {
                return;
            }

            if (_faderStage == FaderStages.FullyFadedOut)
            {
                return;
            }

            float autoScaleFactor;
            Vector2 finalPosition;
            if (_autoZooming)
            {
                // The scale starts at 4 and shrinks to 1. With 40 frames, timer 40 gives 4, timer
                // 20 gives 2, and 10 or less is clamped to 1.
                autoScaleFactor = 4f*_autoZoomTimer/_autoZoomTime;
                if (autoScaleFactor < 1)
                {
                    autoScaleFactor = 1.0f;
                }

                // Centres horizontally, assuming 8 pixels per character at the current scale and
                // ignoring DrawPosition.X. It lifts the text 8 * scale + 8 pixels above
                // DrawPosition.Y, which is 24 at scale 2.
                int xPos = GraphicsProvider.WidthInPixels - (int) ((_text.Length*8.0f)*autoScaleFactor);
                finalPosition = new Vector2(xPos/2, DrawPosition.Y - (((8.0f*autoScaleFactor) + 8.0f)));
            }
            else
            {
                autoScaleFactor = 1.0f;
                finalPosition = DrawPosition.ToVector2();
            }


            if (Shadowed)
            {
                // The shadow is drawn in black with a negative origin, which shifts it down and to
                // the right of the text by the scale in pixels, on the next layer value.
                GraphicsProvider.SpriteBatch.DrawString(
                    Font,
                    _text,
                    finalPosition,
                    Color.Black,
                    0.0f,
                    new Vector2(-1, -1),
                    autoScaleFactor,
                    SpriteEffects.None,
                    ((SpriteLayers) Layer + 1).ToFloat()
                    );
            }

            GraphicsProvider.SpriteBatch.DrawString(
                Font,
                _text,
                finalPosition,
                ActualColor,
                0.0f,
                Vector2.Zero,
                autoScaleFactor,
                SpriteEffects.None,
                Layer.ToFloat()
                );
        }

        public override string ToString()
        {
            return "TextSprite:" + _text;
        }
    }
}
