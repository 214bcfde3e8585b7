/*
 * Shows the logo on a black screen through a timed fade sequence, then closes. Focus resets the
 * timer to 90 and the fader to black; when the timer runs out, the logo fades in over 15 steps.
 * The fade-in handler plays the logo sound and allows 120 ticks, after which the logo fades out
 * over 15 steps. The fade-out handler then sets a 60-tick wait, and Close follows once the fader
 * is waiting again. Update chooses each step from the fader's stage and the _screenShown flag.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using TelraNix.Engine;

namespace TelraNix.Bastille
{
	internal class SplashScreen : Control
	{
		private readonly Point _logoPosition = new Point(124, 87);

		private Texture2D _logo;
		private int _showLogoTimer;

		private Fader _fader;

		public override void Initialize()
		{
            _fader = new Fader();
            AddChildControl(_fader);

            _logo = GraphicsProvider.LoadTexture("MTB_Logo");

			base.Initialize();
		}

        private bool _screenShown;
        
        public override void Focus()
		{
			_showLogoTimer = 90;
		    _screenShown = false;
            _fader.FadeToBlackImmediately();
		    _fader.FadeInComplete += _fader_FadeInComplete;
		    _fader.FadeOutComplete += _fader_FadeOutComplete;
            LocalExtensions.Play(Songs.Silence);

			base.Focus();
		}

	    private void _fader_FadeInComplete(object sender, EventArgs e)
	    {
	        LocalExtensions.Play(SoundEffects.TelraNixLogo);
	        _showLogoTimer = 120;
	        _screenShown = true;
	    }

	    private void _fader_FadeOutComplete(object sender, EventArgs e)
	    {
	        _showLogoTimer = 60;
	    }

	    public override void Update(GameTime gameTime)
		{
			switch (_fader.Stage)
			{
                case FaderStages.WaitingForScreenTrigger:
				    if (--_showLogoTimer <= 0)
					{
                        // _screenShown tells the first wait, which leads to the fade-in, apart
                        // from the last wait, which leads to Close, since both happen in the same
                        // stage.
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

				case FaderStages.TriggerScreen:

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
			// The screen is cleared to black before the logo is drawn, every frame.
			SpriteBatch.GraphicsDevice.Clear(Color.Black);
			GraphicsProvider.DrawTexture(_logo, _logoPosition, SpriteLayers.PauseOverlay);

			base.Draw(gameTime);
		}
	}
}
