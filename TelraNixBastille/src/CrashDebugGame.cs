/*
 * Stand-alone game shown after a crash. LoadContent appends the exception's message and stack
 * trace, with the version and time, to a log in the user data folder. Draw then shows the same
 * details on screen until Back on pad one is pressed.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Reflection;
using System;

namespace TelraNix.Bastille
{
	public class CrashDebugGame : Game
	{
		SpriteBatch spriteBatch;
        SpriteFont font;

		readonly Exception exception;
		readonly string LogFileName;

		public CrashDebugGame(Exception exception)
		{
			this.exception = exception;

			new GraphicsDeviceManager(this);
			Content.RootDirectory = BastilleGame.ContentProjectDirectory;

			// The same folder that BastilleGame's static constructor created; AppendText adds to
			// the file, so logs of earlier crashes are kept.
			LogFileName = BastilleGame.MyApplicationFolder + "EscapeGoat_CrashLog.txt";
		}

		/// <summary>
		/// The full four-part version of the assembly that declares o's type.
		/// </summary>
		public static string GetProductVersion(object o)
		{
			var asmName = o.GetType().Assembly.GetName();
			Version ver = asmName.Version;

			return ver.ToString();
		}


		protected override void LoadContent()
		{
			// write excpetion to disk
			StreamWriter sw = File.AppendText(LogFileName);
			// The finally block closes the writer even if a write throws.
			try
			{
				sw.WriteLine("Version: " + GetProductVersion(this));
                sw.WriteLine(DateTime.Now.ToString());
                sw.WriteLine("Exception:");
				sw.WriteLine(exception.Message);
				sw.WriteLine("Stack trace:");
				sw.WriteLine(exception.StackTrace);
				sw.WriteLine();
			}
			finally
			{
				sw.Close();
			}

			// A failure here leaves the sprite batch unset, so Draw throws and its catch exits the
			// game instead of showing text.
			try
			{
                font = Content.Load<SpriteFont>("DebugFont");
                spriteBatch = new SpriteBatch(GraphicsDevice);
			}
			catch (Exception) { }

		}

		protected override void Update(GameTime gameTime)
		{
			if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
				this.Exit();

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);
			// Any drawing failure exits the game rather than throwing again inside the crash
			// screen.
			try
			{
				spriteBatch.Begin();
				spriteBatch.DrawString(font, "PORK CHOP SANDWICHES!", new Vector2(10, 0), Color.White);

                spriteBatch.DrawString(font, MenuStrings.CrashLogSavedTo + LogFileName, new Vector2(10, 20), Color.White);

                spriteBatch.DrawString(font, string.Format("Exception: {0}", exception.Message), new Vector2(10, 40), Color.White);
                spriteBatch.DrawString(font, string.Format("Stack Trace:\n{0}", exception.StackTrace), new Vector2(10, 60), Color.White);
                spriteBatch.End();
			}
			catch
			{
				this.Exit();
				return;
			}
			


			base.Draw(gameTime);
		}
	}
}
