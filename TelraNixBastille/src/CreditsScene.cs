/*
 * Shows a scrolling credits screen. Focus resets the scroll and starts the credits song, and
 * Initialize builds the credit list and the line on which each credit begins. Update moves
 * everything up half a pixel per call, and Draw renders each credit at the scroll offset plus its
 * start line times 16 pixels. HandleInput closes the scene on the Back action or once the scroll
 * passes MinimumScroll, so the scene also ends without input.
 */
using System.Collections.Generic;
using TelraNix.Bastille.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Bastille
{
    class CreditsScene : Control
    {
        /// <summary>
        /// Blank lines left between one credit and the next.
        /// </summary>
        const int LineSpacing = 6;
        /// <summary>
        /// Y offset in pixels given to the first credit on each Focus.
        /// </summary>
        const int ScrollStart = 250;
        const int indent = 96;
        List<GameCredit> _credits;
        float _scroll;
        /// <summary>
        /// Lowest scroll value kept before the scene closes; set in Initialize.
        /// </summary>
        int MinimumScroll;
        /// <summary>
        /// Start of each credit, counted in 16-pixel lines from the top of the list.
        /// </summary>
        int[] _creditStartPositions;

        public override void Focus()
        {
            _scroll = ScrollStart;
            Songs.Credits.Play();
            base.Focus();
        }

        public override void Initialize()
        {
            _credits = new List<GameCredit>();
            _credits.Add(new GameCredit(new[] { "Design, Programming,", "Graphics and Sound:" },
                new[] { "Alex Morgan" } ));
            _credits.Add(new GameCredit(new[] { "Music Mixing and", "Mastering" }, new[] { "Ironworks" }));
            _credits.Add(new GameCredit(new[] { "Cover Illustrations" }, new[] { "Dana Whitfield" }));
            _credits.Add(new GameCredit(new[] { "Inner Circle", "of Design Advisors" },
                new[] { "Jordan Blake", "Casey Rowan", "Morgan Ellis", "Taylor Quinn", "Riley Hart" }));
            _credits.Add(new GameCredit(new [] { "Playtesting, Design Advice", "and Spiritual Support" }, new[] { 
                "Sam Avery", "Luc Marchand-Roy", "Drew Castillo", "Noel Farris", "Glen Hartwig", 
                "Corey Hale", "Julian Hayes", "Milo Jensen", "Brent Jarvis", "Gavin Kerr", "Owen Keane", 
                "Kira Lane", "Yusuf Lind", "Carl Lowry", "Quintarius", "Far Hills Studio", "Mara Lund", "Matt Moss", 
                "Ada Noble", "Kurt Nash", "Rowan O'Leary", "Elliot Paredes", "Marisa Reyes", 
                "Bryce Shelton", "Megan Stroud", "Aaron Tillman", "Dean Vance" }));
            _credits.Add(new GameCredit(new[] { "EasyStorage", "by" }, new[] { "Pat Greer" })); 
            _credits.Add(new GameCredit(new[] { "Vinque Font", "by" }, new[] { "Gil Ardmore" })); 
            _credits.Add(new GameCredit(new[] { "Soundtrack Available", "at" }, new[] { "www.telranix.example" }));
            _credits.Add(new GameCredit(new[] { "Copyright (C) 2011" }, new[] { "TelraNix" }));

            _creditStartPositions = new int[_credits.Count];
            int lineCount = 0;
            for (int a = 0; a < _credits.Count; a++)
            {
                _creditStartPositions[a] = lineCount;
                lineCount += _credits[a].GetLineCount() + LineSpacing;
            }

            // The list is lineCount * 16 pixels tall; with the credits above lineCount is 118,
            // which gives -1888 + 125 - 60 = -1823.
            MinimumScroll = -lineCount * 16 + 125 - 60;

            base.Initialize();
        }

        public override void HandleInput()
        {
            // Starting from 250 and falling 0.5 per update, the scroll drops below -1823 after
            // about 4,150 updates, closing the scene with no input.
            if (MyController.IsActionSet(PlayerActions.Back) || _scroll < MinimumScroll)
            {
                Close();
            }
            base.HandleInput();
        }

        public override void Update(GameTime gameTime)
        {                        
            base.Update(gameTime);

            // Half a pixel per call; the float keeps the fraction and Draw casts it to int, so the
            // text moves one pixel every second call.
            _scroll -= 0.5f;

            DebugHud.Text = MinimumScroll + ", " + (int)_scroll;
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch.GraphicsDevice.Clear(Color.Black);            
            for (int a = 0; a < _credits.Count; a++)
            {
                var c = _credits[a];
                c.Draw(GraphicsProvider, (int)_scroll + (_creditStartPositions[a] * 16));
            }
        }

        class GameCredit
        {
            public string[] Titles;
            public string[] Names;

            public int GetLineCount()
            {
                // One line more than the text rows, which holds the 8-pixel gap that Draw leaves
                // between titles and names.
                return Titles.Length + Names.Length + 1;
            }

            public GameCredit(string[] titles, string[] names)
            {
                Titles = titles;
                Names = names;
            }

            /// <summary>
            /// Titles are drawn in gold on 16-pixel rows from yOffset, and names follow in light
            /// blue, starting 8 pixels below where another title row would begin, all at x =
            /// indent.
            /// </summary>
            public void Draw( IGraphicsService graphicsProvider, int yOffset )
            {
                for (int a = 0; a < Titles.Length; a++)
                {
                    graphicsProvider.DrawString(Titles[a], Fonts.Vinque, indent, yOffset + (a * 16),
                        true, Color.Gold, true);
                }
                for (int a = 0; a < Names.Length; a++)
                {
                    graphicsProvider.DrawString(Names[a], Fonts.Vinque, indent, yOffset + (a * 16) + 
                        8 + (Titles.Length * 16),
                        true, Color.LightBlue, true);
                }
            }
        }
    }
}
