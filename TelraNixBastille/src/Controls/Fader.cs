/*
 * Draws a black overlay whose opacity follows a four-stage fade, counting frames down in Update
 * and raising an event when a fade finishes. FadeIn and FadeOut both go through StartFade, which
 * sets the stage, the length and the counter, and makes the control enabled and visible. Update
 * then counts down once a frame. FadeLevel turns the stage and counter into how much of the scene
 * shows, and Draw uses that as the overlay's darkness. ScatterFader uses the same level but
 * blackens whole 16-pixel tiles, each once the darkness passes that tile's own random threshold.
 */
using System;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Controls
{
    /// <summary>
    /// Covers its area with black that fades in or out over a number of frames.
    /// </summary>
    public class Fader : Control
    {
        private int _fadeTime;
        private int _fadeTimer;

        public Fader()
        {
            Stage = FaderStages.FullyFadedIn;
            Layer = SpriteLayers.FaderOverlay;
            SetArea(0, 0, Constants.RoomWidthInPixels, Constants.RoomHeightInPixels);
        }

        public event EventHandler FadeInComplete;
        public event EventHandler FadeOutComplete;

        public SpriteLayers Layer { get; set; }

        public FaderStages Stage { get; private set; }

        public bool IsFading
        {
            get { return Stage == FaderStages.FadingIn || Stage == FaderStages.FadingOut; }
        }

        /// <summary>
        /// How much of the scene shows through: 1 fully, 0 not at all.
        /// </summary>
        public float FadeLevel
        {
            get
            {
                switch (Stage)
                {
                    case FaderStages.FadingIn:
                        // The counter runs from _fadeTime down to 0, so fading in goes from 0 to
                        // 1: with 10 frames, after 4 updates the counter is 6 and the level is
                        // 0.4. Fading out runs the same way in reverse.
                        return 1f - (float)_fadeTimer / _fadeTime;
                    case FaderStages.FadingOut:
                        return (float)_fadeTimer / _fadeTime;
                    case FaderStages.FullyFadedOut:
                        return 0f;
                    default:
                        return 1f;
                }
            }
        }

        /// <summary>
        /// From black to the scene.
        /// </summary>
        public void FadeIn(int frames)
        {
            StartFade(FaderStages.FadingIn, frames);
        }

        /// <summary>
        /// From the scene to black.
        /// </summary>
        public void FadeOut(int frames)
        {
            StartFade(FaderStages.FadingOut, frames);
        }

        public void FadeToBlackImmediately()
        {
            Stage = FaderStages.FullyFadedOut;
        }

        public void FadeToFullImmediately()
        {
            Stage = FaderStages.FullyFadedIn;
        }

        private void StartFade(FaderStages stage, int frames)
        {
            Stage = stage;
            // At least one frame, so FadeLevel never divides by zero, and a fade of 0 or fewer
            // frames ends on the next Update.
            _fadeTime = Math.Max(1, frames);
            _fadeTimer = _fadeTime;
            Enabled = true;
            Visible = true;
        }

        public override void Update(GameTime gameTime)
        {
            // The counter only runs while fading. When it reaches zero, the stage becomes the
            // matching fully-faded stage and its event fires once, because IsFading is false after
            // that.
            if (IsFading && --_fadeTimer <= 0)
            {
                if (Stage == FaderStages.FadingIn)
                {
                    Stage = FaderStages.FullyFadedIn;
                    if (FadeInComplete != null)
                        FadeInComplete(this, EventArgs.Empty);
                }
                else
                {
                    Stage = FaderStages.FullyFadedOut;
                    if (FadeOutComplete != null)
                        FadeOutComplete(this, EventArgs.Empty);
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            float darkness = 1f - FadeLevel;
            // Nothing is drawn while the scene is fully shown.
            if (darkness > 0f)
                GraphicsProvider.DrawSolidRectangle(MyArea, new Color(0f, 0f, 0f, darkness), Layer);
            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// A fader that blackens its area tile by tile, in a scattered order.
    /// </summary>
    public class ScatterFader : Fader
    {
        private readonly float[,] _tileThresholds;

        public ScatterFader(int widthInTiles, int heightInTiles)
        {
            // Each tile gets a threshold in [0, 1). A tile turns black once darkness passes its
            // threshold, so the share of black tiles grows with darkness, and every tile is black
            // at darkness 1.
            _tileThresholds = new float[widthInTiles, heightInTiles];
            var random = new Random();
            for (int x = 0; x < widthInTiles; x++)
                for (int y = 0; y < heightInTiles; y++)
                    _tileThresholds[x, y] = (float)random.NextDouble();
            // The area covers the tile grid from the top left, replacing the room-sized area set
            // by the base constructor.
            SetArea(0, 0, widthInTiles * 16, heightInTiles * 16);
        }

        public override void Draw(GameTime gameTime)
        {
            float darkness = 1f - FadeLevel;
            for (int x = 0; x < _tileThresholds.GetLength(0); x++)
                for (int y = 0; y < _tileThresholds.GetLength(1); y++)
                {
                    if (_tileThresholds[x, y] < darkness)
                        GraphicsProvider.DrawSolidRectangle(new Rectangle(TopLeftPosition.X + x * 16, TopLeftPosition.Y + y * 16, 16, 16), Color.Black, Layer);
                }
        }
    }
}
