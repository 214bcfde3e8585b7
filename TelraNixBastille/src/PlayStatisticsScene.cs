/*
 * Shows the end-of-game statistics screen (total time, rooms completed out of the world's total,
 * and the death count), then fades back to the splash screen. Initialize builds the fixed heading
 * lines, an empty value line for each statistic and a Fader child. Focus must run after that,
 * because it fills and centers the value lines from the action scene's GameState. HandleInput
 * starts a fade-out on Back or OK, and the fader's completion event switches scenes. One shared
 * instance is reached through Instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.LevelData;

namespace TelraNix.Bastille
{
    internal class PlayStatisticsScene : Control
    {
        private readonly Vector2 textTopLeft = new Vector2(16, 16);

        private string _totalText = string.Empty;

        private TextSprite HeaderSprite;
        private TextSprite TotalTimeHeaderSprite;
        private TextSprite TotalTimeSprite;
        private TextSprite CompletionLevelHeaderSprite;
        private TextSprite CompletionLevelSprite;
        private TextSprite DiedHeaderSprite;
        private TextSprite DiedSprite;
        private TextSprite HintSprite;

        /// <summary>
        /// Holds all eight text sprites in creation order, for Draw.
        /// </summary>
        private List<TextSprite> _textSprites = new List<TextSprite>();

        private readonly Vector2 singleLine = new Vector2(0, 16);

        private Fader _fader;

        public GameState GameState { get; set; }

        public override void Initialize()
        {
            HeaderSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            HeaderSprite.Text = "So, You Managed to Escape...";
            HeaderSprite.DrawColor = Color.LightGray;
            HeaderSprite.Center(1);
            _textSprites.Add(HeaderSprite);

            TotalTimeHeaderSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            TotalTimeHeaderSprite.Text = "Total Time:";
            TotalTimeHeaderSprite.DrawColor = Color.Yellow;
            TotalTimeHeaderSprite.Center(5);
            _textSprites.Add(TotalTimeHeaderSprite);

            // Value sprites get no text or centering here; Focus sets their text from the game
            // state and then centers them.
            TotalTimeSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            TotalTimeSprite.DrawColor = Color.White;
            _textSprites.Add(TotalTimeSprite);

            CompletionLevelHeaderSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            CompletionLevelHeaderSprite.Text = "Rooms Completed:";
            CompletionLevelHeaderSprite.DrawColor = Color.Yellow;
            CompletionLevelHeaderSprite.Center(10);
            _textSprites.Add(CompletionLevelHeaderSprite);

            CompletionLevelSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            CompletionLevelSprite.DrawColor = Color.White;
            _textSprites.Add(CompletionLevelSprite);

            DiedHeaderSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            DiedHeaderSprite.Text = "Died:";
            DiedHeaderSprite.DrawColor = Color.Yellow;
            DiedHeaderSprite.Center(15);
            _textSprites.Add(DiedHeaderSprite);

            DiedSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            DiedSprite.DrawColor = Color.Red;
            _textSprites.Add(DiedSprite);

            HintSprite = GraphicsProvider.CreateTextSprite(Fonts.Vinque);
            HintSprite.Text = "Secret Hint: Press ^+_ on New Game";
            HintSprite.Center(21);
            HintSprite.DrawColor = Color.LightGray;
            _textSprites.Add(HintSprite);

            // The fader's FadeOutComplete event is what sends this scene to the splash screen.
            _fader = new Fader();
            _fader.FadeOutComplete += _fader_FadeOutComplete;
            AddChildControl(_fader);

            base.Initialize();
        }

        private void _fader_FadeOutComplete(object sender, EventArgs e)
        {
            SceneManager.EnterScene(GameScenes.SplashScreen);
        }

        private static PlayStatisticsScene _instance;
        public static PlayStatisticsScene Instance
        {
            get
            {
                // The instance is created on first access, and later accesses return the same
                // object, so its sprites and fader persist between visits.
                if (_instance == null)
                {
                    _instance = new PlayStatisticsScene();
                }

                return _instance;
            }
        }

        public override void Focus()
        {
            // The fader is reset to fully shown so each visit displays the statistics at once,
            // even after an earlier fade-out.
            _fader.FadeToFullImmediately();

            GameState = SceneManager.ActionSceneInstance.GameState;
            // This is kind of a hack, but leaving the game scene through this fasion always asserts at the end that someone
            // died, even if you aren't cheating or coming here through a cheat method.  The hint message is a CYA, in case someone
            // accidentally sees this:
            if (GameState == null)
            {
                GameState = new GameState();
                GameState.AddPlayerDeath();
                GameState.MyWorld = WorldDef.CreateNewUserWorld();
            }

            TotalTimeSprite.Text = GameState.TotalTimeString;
            TotalTimeSprite.Center(7);

            int totalRoomsInWorld = GameState.MyWorld.TotalRoomsInWorld;
            int roomsCompleted = GameState.RoomsCompleted;

            // The hint shows only when every room in the world is completed: at 42 of 42 it is
            // visible, at 41 of 42 it is hidden.
            if (totalRoomsInWorld == roomsCompleted)
            {
                HintSprite.IsVisible = true;
            }
            else
            {
                HintSprite.IsVisible = false;
            }

            CompletionLevelSprite.Text = (roomsCompleted).ToString() + " of " + (totalRoomsInWorld).ToString();
            CompletionLevelSprite.Center(12);

            // Infinite hat mode adds 1000 to the displayed death count, so 3 deaths display as
            // "1003 times".
            int extra = (GameState.InfiniteHatMode) ? 1000 : 0;

            DiedSprite.Text = (extra + GameState.TotalDeathCount).ToString() + " times";
            DiedSprite.Center(17);

            base.Focus();
        }

        public override void HandleInput()
        {
            if (MyController.IsActionSet(PlayerActions.Back) || MyController.IsActionSet(PlayerActions.OK))
            {
                // Fades out over 240 steps and silences the music; the splash screen is entered
                // when the fade finishes.
                _fader.FadeOut(240);
                LocalExtensions.Play(Songs.Silence);
            }

            base.HandleInput();
        }

        public override void Draw(GameTime gameTime)
        {
            // The UIText layer is reapplied to each sprite on every draw, just before that sprite
            // is drawn.
            foreach (TextSprite text in _textSprites)
            {
                text.Layer = SpriteLayers.UIText;
                text.Draw();
            }

            base.Draw(gameTime);
        }
    }
}
