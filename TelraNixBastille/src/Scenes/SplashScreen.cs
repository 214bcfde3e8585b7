/*
 * Shows a logo on a black screen as a timed sequence run by a child fader: a dark pause, a fade-in
 * with a sound, a hold, a fade-out, a second pause, then Close. Focus must run before Update,
 * because it resets the timer and the shown flag and hooks the fader's completion events that move
 * the sequence forward.
 */
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Bastille.Controls;
using Microsoft.Xna.Framework;

namespace TelraNix.Bastille.Scenes
{
    class SplashScreen : Control
    {
        Texture2D _logo;
        /// <summary>
        /// Counts down once per Update call while the fader is fully in or fully out; it starts at
        /// 90 before the fade-in, Constants.SplashScreenTime while the logo is held, and 60 after
        /// the fade-out.
        /// </summary>
        int _showLogoTimer;
        readonly Point _logoPosition = new Point(124, 87);
        Fader _fader;
        /// <summary>
        /// Set when the fade-in completes; it decides whether the next dark pause ends in a fade-in
        /// or in Close.
        /// </summary>
        bool _screenShown;
        public SplashScreen()
        {
        }

        public override void Initialize()
        {
            _fader = new Fader();
            AddChildControl(_fader);
            _logo = GraphicsProvider.LoadTexture("MTB_Logo");
            base.Initialize();
        }

        public override void Focus()
        {
            _showLogoTimer = 90;
            _screenShown = false;
            _fader.FadeToBlackImmediately();
            _fader.FadeInComplete += (sender, eventArgs) => 
            {
                SoundEffects.TelraNixLogo.Play();
                _showLogoTimer = Constants.SplashScreenTime;
                _screenShown = true;
            };
            _fader.FadeOutComplete += (sender, eventArgs) =>
            {
                _showLogoTimer = 60;
            };
            Songs.Silence.Play();
            base.Focus();
        }

        public override void Update(GameTime gameTime)
        {
            FaderStages stage = _fader.Stage;
            switch(stage)
            { 
                case FaderStages.FullyFadedOut:
                    // Pre-decrement, so a timer of 90 reaches zero on the 90th Update spent fully
                    // faded out.
                    if (--_showLogoTimer <= 0) 
                    {
                        if (!_screenShown)
                        {
                            _fader.FadeIn(15);
                        }
                        else
                        {
                            Close();
                        }
                    }
                    break;
                case FaderStages.FullyFadedIn:
                    if (--_showLogoTimer <= 0)
                    {
                        _fader.FadeOut(15);
                    }
                    break;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch.GraphicsDevice.Clear(Color.Black);
            GraphicsProvider.DrawTexture(_logo, _logoPosition, SpriteLayers.Background);
            base.Draw(gameTime);
        }
    }
}
