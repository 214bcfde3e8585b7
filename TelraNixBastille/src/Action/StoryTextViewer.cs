/*
 * Displays story and tutorial text from registered providers over a darkened half of the room.
 * Each Update scans the provider list and switches to an active provider that is not yet current.
 * It takes that provider's text from the provider itself or from the story table by instance ID,
 * replaces %-prefixed action tokens with the player's current key or button, and hands the result
 * to a child TextAnimator. While a provider stays active, its color is copied to the animator, and
 * it is notified each frame once all text is shown. When none is active, the viewer drops the
 * provider and hides the animator, so Initialize must run before any provider becomes active.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TelraNix.Bastille.Controls;

namespace TelraNix.Bastille.Action
{
    /// <summary>
    /// Control that owns one TextAnimator child and an ordered list of text providers; list order
    /// decides which active provider is seen first.
    /// </summary>
    public class StoryTextViewer : Control
    {
        #region Constructors (1) 

        public StoryTextViewer() { }

        #endregion Constructors 

        #region Fields (8) 

        /// <summary>
        /// Optional lookup for provider text; while it is null, every provider's own Text is used.
        /// </summary>
        private IStoryTextRepository _storyTable;
        /// <summary>
        /// Provider whose text is on screen; null when nothing is shown, which Draw and
        /// IsShowingText depend on.
        /// </summary>
        private IStoryTextProvider _currentTextProvider;
        /// <summary>
        /// Registered providers in insertion order; duplicates are not rejected, and the list is
        /// only emptied by ClearTextProviders.
        /// </summary>
        private List<IStoryTextProvider> _textProviders = new List<IStoryTextProvider>();
        /// <summary>
        /// Indexed by a provider's Intensity in Draw, so intensities must lie in 0..255; filled by
        /// the static constructor.
        /// </summary>
        public static Color[] ColorFadeTable;

        /// <summary>
        /// Maps each token that may appear in story text to the action whose current binding
        /// replaces it in InsertTutorialKeys.
        /// </summary>
        private static readonly Dictionary<string, PlayerActions> TutorialKeySymbols = new Dictionary<string, PlayerActions>()
                                                                                           {
                                                                                               {"%jump", PlayerActions.Jump},
                                                                                               {"%summon", PlayerActions.SummonMouse},
                                                                                               {"%teleport", PlayerActions.UseHat},
                                                                                               {"%dash", PlayerActions.Dash},
                                                                                               {"%restart", PlayerActions.RestartRoom},
                                                                                               {"%up", PlayerActions.MoveUp},
                                                                                               {"%down", PlayerActions.MoveDown},
                                                                                               {"%openeditor", PlayerActions.OpenEditor},
                                                                                               {"%delete", PlayerActions.Delete}
                                                                                           };
        /// <summary>
        /// Gamepad buttons written into the text as single characters 128 to 139; buttons missing
        /// from this map fall back to D-pad words or to nothing.
        /// </summary>
        private static readonly Dictionary<Buttons, char> ButtonCharactersXbox = new Dictionary<Buttons, char>()
                                                                                        {
                                                                                            {Buttons.A,(char)128},
                                                                                            {Buttons.B,(char)129},
                                                                                            {Buttons.X,(char)130},
                                                                                            {Buttons.Y,(char)131},
                                                                                            {Buttons.LeftTrigger,(char)132},
                                                                                            {Buttons.RightTrigger,(char)133},
                                                                                            {Buttons.LeftShoulder,(char)134},
                                                                                            {Buttons.RightShoulder,(char)135},
                                                                                            {Buttons.Back,(char)136},
                                                                                            {Buttons.Start,(char)137},
                                                                                            {Buttons.LeftStick,(char)138},
                                                                                            {Buttons.RightStick,(char)139},
                                                                                        };
        private static readonly Dictionary<Buttons, char> ButtonCharactersOnLive = new Dictionary<Buttons, char>()
                                                                                        {
                                                                                            {Buttons.A,(char)144},
                                                                                            {Buttons.B,(char)145},
                                                                                            {Buttons.X,(char)146},
                                                                                            {Buttons.Y,(char)147},
                                                                                            {Buttons.LeftTrigger,(char)148},
                                                                                            {Buttons.RightTrigger,(char)149},
                                                                                            {Buttons.LeftShoulder,(char)150},
                                                                                            {Buttons.RightShoulder,(char)151},
                                                                                            {Buttons.Back,(char)152},
                                                                                            {Buttons.Start,(char)153},
                                                                                            {Buttons.LeftStick,(char)154},
                                                                                            {Buttons.RightStick,(char)155},
                                                                                        };

        /// <summary>
        /// Fill areas for Draw, picked by DrawingUpperHalfOfScreen; each spans the full room width,
        /// and the bottom one starts where the top one ends.
        /// </summary>
        private static readonly Rectangle TopHalfScreenRect = new Rectangle(0, 0, Constants.RoomWidthInPixels, Constants.RoomHeightInPixels / 2);
        private static readonly Rectangle BottomHalfScreenRect = new Rectangle(0, Constants.RoomHeightInPixels / 2, Constants.RoomWidthInPixels, Constants.RoomHeightInPixels / 2);

        #endregion Fields 

        #region Properties (3) 

        #region IsShowingText Property

        public bool IsShowingText
        {
            // True only while a current provider exists and still reports Active;
            // ClearTextProviders makes it false at once.
            get { return _currentTextProvider != null && _currentTextProvider.Active; }
        }

        public void SetStoryTable(IStoryTextRepository storyTable)
        {
            // Only affects text loaded when a provider next becomes current; text already on
            // screen is not refetched.
            _storyTable = storyTable;
        }

        #endregion

        /// <summary>
        /// Null until Initialize creates it; then it is the child control that reveals the text.
        /// </summary>
        public TextAnimator TextAnimator { get; private set; }

        #endregion Properties 

        #region Events (1) 

        /// <summary>
        /// Raised with null event args each time a new provider's text is loaded into the animator.
        /// </summary>
        public event EventHandler StoryTextActivated;

        #endregion Events 

        #region Methods (7) 

        #region Public Methods (7) 

        /// <summary>
        /// Does not call Deactivate on the current provider; the provider is simply dropped along
        /// with the rest.
        /// </summary>
        public void HideText()
        {
            // This will close the action screen on the next frame because the providers will be cleared.
            ClearTextProviders();
        }


        /// <summary>
        /// When several providers become active in the same frame and none is current, the one
        /// added earliest is taken first.
        /// </summary>
        public void AddStoryProvider(IStoryTextProvider textProvider)
        {
            _textProviders.Add(textProvider);
        }

        /// <summary>
        /// Scan order matters: the first active provider that is not current becomes current and
        /// the scan stops. An active provider that is already current only updates DrawColor and
        /// the scan goes on, so an active provider later in the list still replaces it in the same
        /// frame. After a switch, the new provider's color is first applied on the next frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // We will scan the text providers for the highest-intensity provider that is active. Providers are responsible for setting their Active 
            // state to false when their message is completed. The highest-intensity text provider wins.
            bool activeTextProviders = false;
            foreach (IStoryTextProvider textProvider in _textProviders)
            {
                // If we're active but are not the current text provider, something has changed. Even if we ARE the active one, this flag confirms
                // that we should remain displayed.
                if (textProvider.Active)
                {
                    // Throws if Initialize has not created the animator yet.
                    TextAnimator.Visible = true;
                    activeTextProviders = true;

                    // Switch to this new text provider if we're not already showing its text.
                    if (_currentTextProvider != textProvider)
                    {
                        // Inform the previous provider that their process has been interrupted, if such a provider exists.
                        if (_currentTextProvider != null)
                            _currentTextProvider.Deactivate();

                        // Load in the new one.
                        _currentTextProvider = textProvider;
                        // Custom text or a missing story table means the provider's own Text is
                        // used; otherwise the table lookup by InstanceID is used, and a missing
                        // entry shows as empty text.
                        string textString = "";

                        // Fetch the text from the provider.
                        textString = _currentTextProvider.HasCustomText || _storyTable == null
                            ? _currentTextProvider.Text
                            : _storyTable.GetStoryText(_currentTextProvider.InstanceID) ?? string.Empty;

                        string finalText;

                        // Any inserted tutorial messages?
                        finalText = InsertTutorialKeys(textString);

                        // DrawRow is also what DrawingUpperHalfOfScreen tests to choose which half
                        // to darken.
                        TextAnimator.SetText(finalText, 32, _currentTextProvider.DrawRow);
                        // Fired after SetText, so handlers find the new text already loaded.
                        if (StoryTextActivated != null)
                            StoryTextActivated(this, null);

                        // Don't keep checking.
                        break;
                    }

                    // This handles applying special effects to the TextAnimator.
                    TextAnimator.DrawColor = _currentTextProvider.CurrentColor;

                }
            }

            // Guess you aren't active, we're going to shut down.
            if (activeTextProviders == false)
            {
                // Forgets the provider without calling Deactivate; the null check covers Update
                // running before Initialize.
                _currentTextProvider = null;
                if (TextAnimator != null)
                    TextAnimator.Visible = false;
            }

            // All text has been shown. Notify the text provider.
            else if (TextAnimator.IsAllTextShown)
            {
                // Reached only when a provider was active this frame, so _currentTextProvider is
                // set; this repeats every frame while the text stays fully shown and the provider
                // stays active.
                _currentTextProvider.MarkTextComplete();
            }

            // Child updates, including the TextAnimator, run after the provider state is settled.
            base.Update(gameTime);
        }

        /// <summary>
        /// Every occurrence of each found token is replaced, and tokens are tested against the
        /// unmodified input. For example, if Jump is bound to a key whose localized name is Space,
        /// "Press %jump" becomes "Press Space". Only player one's controller is read, and a null
        /// input throws on Contains.
        /// </summary>
        public static string InsertTutorialKeys(string input)
        {
            // We've got some key symbols to insert dynamically into this text.
            string alteredInput = input;
            foreach (string symbol in TutorialKeySymbols.Keys)
            {
                if (input.Contains(symbol))
                {
                    // Find out what key this game action maps to currently.
                    string localizedActionKeyName = "";
                    // The device in use decides whether a button glyph or a key name is inserted.
                    if (BastilleGame.PlayerOneController.IsUsingGamepad)
                    {
                        Buttons button = BastilleGame.PlayerOneController.GetButtonMappedToAction(TutorialKeySymbols[symbol]);
                        // Face, trigger, shoulder, Back, Start and stick buttons become one glyph
                        // character, and D-pad up and down become menu words. Any other button
                        // leaves the name empty, so the token is removed from the text.
                        if (ButtonCharactersXbox.ContainsKey(button))
                            localizedActionKeyName = ButtonCharactersXbox[button].ToString();
                        else if (button == Buttons.DPadDown)
                            localizedActionKeyName = MenuStrings.Down;
                        else if (button == Buttons.DPadUp)
                            localizedActionKeyName = MenuStrings.Up;
                    }
                    else
                    {
                        Keys key = BastilleGame.PlayerOneController.GetKeyMappedToAction(TutorialKeySymbols[symbol]);
                        localizedActionKeyName = key.ToLocalizedString();
                    }

                    alteredInput = alteredInput.Replace(symbol, localizedActionKeyName);
                }
            }

            return alteredInput;
        }

        /// <summary>
        /// Determines whether text should be drawn on the upper portion of the screen. If
        /// false, then the bottom half is assumed.
        /// </summary>
        public bool DrawingUpperHalfOfScreen
        {
            // Rows below 10 use the top half, e.g. row 9 is top and row 10 is bottom; this throws
            // when no provider is current, which Draw avoids by returning early.
            get { return _currentTextProvider.DrawRow < 10; }
        }

        private static Color GetColorFromPercent(int current, int max)
        {
            float percent = (float)current / (float)max;
            return new Color(percent,
                             percent,
                             percent,
                             1.0f);
        }

        /// <summary>
        /// Empties the viewer at once; any provider to show later has to be added again with
        /// AddStoryProvider.
        /// </summary>
        public void ClearTextProviders()
        {
            _textProviders.Clear();
            _currentTextProvider = null;
            if (TextAnimator != null)
                TextAnimator.Visible = false;
        }

        #endregion Public Methods 

        #endregion Methods 

        #region Overridden Methods (2) 

        public override void Initialize()
        {
            TextAnimator = new TextAnimator();
            TextAnimator.TopLeftPosition = new Point(64, 48);
            // Registering the animator as a child lets base.Update and base.Draw drive it.
            AddChildControl(TextAnimator);
            base.Initialize();
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is darkened when no text is shown.
            if (_currentTextProvider == null)
                return;

            // Darkens the half holding the text with the fade color for the provider's Intensity,
            // on the fader layer, before base.Draw renders the child text over it.
            GraphicsProvider.DrawSolidRectangle(
                DrawingUpperHalfOfScreen ? TopHalfScreenRect : BottomHalfScreenRect,
                ColorFadeTable[(_currentTextProvider.Intensity)], SpriteLayers.ActionFader);

            base.Draw(gameTime);
            
        }

        #endregion Overridden Methods 

        #region Static Constructor 

        static StoryTextViewer()
        {
            ColorFadeTable = new Color[256];
            for (int i = 0; i < ColorFadeTable.Length; ++i)
            {
                // The alpha argument is i minus 96: index 96 gives 0 and index 255 gives 159, so a
                // higher intensity gives a darker fill; indices below 96 pass a negative value.
                ColorFadeTable[i] = new Color(0, 0, 0, i-96);

            }
        }

        #endregion
    }
}
