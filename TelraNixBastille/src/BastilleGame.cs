/*
 * Hosts the game loop. The static constructor picks and creates a per-user data folder, and
 * Initialize builds the screen, sound, controllers and services; the framework's LoadContent call
 * then creates the render targets and enters the first scene. Launch requests from
 * StartInCustomLevel or StartFromSavedGame are only stored, and the next Update consumes them to
 * jump straight into the action scene. Each Update drives the current scene through SceneManager.
 * Each Draw renders that scene into a small room-sized render target, then stretches it onto the
 * back buffer. Static members such as Instance, User, Screen, the two controllers and the language
 * resources serve as shared state for the rest of the program.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using TelraNix.Bastille.Actors;
using TelraNix.Bastille.Audio;
using TelraNix.Bastille.Controls;
using TelraNix.Bastille.Input;
using TelraNix.Bastille.LevelData;
using TelraNix.Bastille.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Console = System.Console;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Diagnostics;


namespace TelraNix.Bastille
{
    public class BastilleGame : Game, IContentService
    {
        #region Fields
        GraphicsDeviceManager graphics;
        SpriteBatch _spriteBatch;
        GraphicsProvider GraphicsProvider;
		/// <summary>
		/// When true, the final upscale in Draw uses linear rather than point sampling;
		/// ToggleScreenSize keeps it equal to the small-screen flag.
		/// </summary>
		bool _filterGraphics = false;
		/// <summary>
		/// Filled by SetupScreenMetrics as rectangles centred in the 1280x720 back buffer: 1104x672
		/// for full size and 993x604 for small.
		/// </summary>
		Rectangle ScreenDrawArea;
		Rectangle ScreenDrawAreaSmall;
        /// <summary>
        /// Sized to the room (23x14 tiles of 16 pixels, so 368x224) and to the editor (33x21 tiles,
        /// so 528x336); CurrentRenderTarget chooses between them on each frame.
        /// </summary>
        RenderTarget2D BackBufferRenderTarget;
        RenderTarget2D BackBufferRenderTargetForEditor;

        SoundPlayer SoundPlayer;
        #endregion

        /// <summary>
        /// Set once by the static constructor, which also creates the folder; CrashDebugGame writes
        /// its log here.
        /// </summary>
        public static readonly string MyApplicationFolder;

        public static readonly bool IsDevelopmentVersion = false;

        #region Construction
        public BastilleGame()
        {
            // Assigned first so static members that read Instance work as soon as the object
            // exists.
            Instance = this;


            this.graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
			GameWindow = this.Window;

            Assembly currentAssembly = GetType().Assembly;
            ResourceManager = StoryStrings.ResourceManager;
        }

        /// <summary>
        /// Chooses the per-user data folder by platform. A MacOSX platform id, or an existing
        /// /Users/ directory, selects the Library/Application Support path under HOME. Other Unix
        /// systems use XDG_DATA_HOME, then HOME/.local/share. Everything else uses the Personal
        /// (documents) folder. A missing or empty variable falls through to the next choice, which
        /// ends at a folder relative to the working directory.
        /// </summary>
        static BastilleGame()
        {
            PlatformID platform = Environment.OSVersion.Platform;
            if (platform == PlatformID.MacOSX || Directory.Exists("/Users/"))
            {
                string home = Environment.GetEnvironmentVariable("HOME");
                MyApplicationFolder = string.IsNullOrEmpty(home)
                    ? "./Escape Goat/"
                    : home + "/Library/Application Support/Escape Goat/";
            }
            else if (platform == PlatformID.Unix)
            {
                string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                string home = Environment.GetEnvironmentVariable("HOME");
                if (!string.IsNullOrEmpty(dataHome))
                    MyApplicationFolder = dataHome + "/Escape Goat/";
                else if (!string.IsNullOrEmpty(home))
                    MyApplicationFolder = home + "/.local/share/Escape Goat/";
                else
                    MyApplicationFolder = "./Escape Goat/";
            }
            else
            {
                string documents = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal)).FullName;
                MyApplicationFolder = documents + "\\Escape Goat\\";
            }

            // Make sure the folder for settings, saves and logs exists.
            if (!Directory.Exists(MyApplicationFolder))
                Directory.CreateDirectory(MyApplicationFolder);
        }
        #endregion
		
		/// <summary>
		/// The whole room in pixels, 368x224.
		/// </summary>
		public static Rectangle FullScreenRect = new Rectangle(0, 0, Constants.RoomWidthInPixels, Constants.RoomHeightInPixels);

		public static User User { get; private set; }

		public static BastilleGame Instance { get; set; }

		public GameWindow GameWindow { get; private set; }

        public static string ContentProjectDirectory { get; protected set; }

        public static Screen Screen { get; private set; }

		// Every frame, may be either the large viewport or the smaller one
		private Rectangle CurrentScreenDrawArea
		{
			get
			{
				return _screenSizeSmall ? ScreenDrawAreaSmall : ScreenDrawArea;
			}
		}

		/// <summary>
		/// For the Zunes; the laptop screens.
		/// </summary>
		private bool _screenSizeSmall = false;

		/// <summary>
		/// Toggle the screen size and filtering 
		/// </summary>
		public void ToggleScreenSize()
		{
			_screenSizeSmall = !_screenSizeSmall;
			// Filtering follows the size mode: it is on for small and off for full.
			_filterGraphics = _screenSizeSmall;
			// In small mode this gives 993/1104, about 0.90; in full mode it gives 1.
			Screen.SizeRatio = (float)CurrentScreenDrawArea.Width / ScreenDrawArea.Width;
			Screen.ChangeDisplayModeNextUpdate(false);
		}


		#region Controllers
		/// <summary>
		/// Static so any code can read player input; Initialize also adds both controllers as
		/// components so that base.Update updates them.
		/// </summary>
		public static EntityController PlayerOneController;

		public static EntityController PlayerTwoController;
		#endregion

        /// <summary>
        /// Pending launch requests, set before the game runs; the next Update consumes them and
        /// then clears them.
        /// </summary>
        LevelData.RoomDef CustomRoomToLaunch = null;
        string[] CustomSaveToLoad = null;
        
        public void StartInCustomLevel(string code)
        {
            // Only decodes the room here; Update launches it once the scenes exist.
            CustomRoomToLaunch = LevelData.RoomDef.FromBase64(code);
        }

        /// <summary>
        /// Accepts the save if it is valid for the world as either a system world or a custom
        /// world. The world's name is its file name without directory or extension, so a path
        /// ending in Foo.maaap gives Foo. On success both paths wait in CustomSaveToLoad for
        /// Update; otherwise it returns false and queues nothing.
        /// </summary>
        public bool StartFromSavedGame(string worldPath, string savePath)
        {

            // Skip the title screen, and go straight in to world selection/game loading.
            string worldFilename = Path.GetFileNameWithoutExtension(worldPath);

            bool isValidSystemSave = GameState.IsValidSaveForWorld(savePath, worldFilename, WorldTypes.System);
            bool isValidCustomSave = GameState.IsValidSaveForWorld(savePath, worldFilename, WorldTypes.Custom);
            if (isValidCustomSave || isValidSystemSave)
            {
                CustomSaveToLoad = new string[] { worldPath, savePath };
                return true;
            }

            return false;
        }

		#region Language
		/// <summary>
		/// Returns the two-letter ISO code of the current thread's UI culture; en-US, for example,
		/// gives en.
		/// </summary>
		public static string DetectNativeLanguageCode()
		{
			CultureInfo cultInfo = Thread.CurrentThread.CurrentUICulture;
			return cultInfo.TwoLetterISOLanguageName;
		}

		static string _cultureCode;

		/// <summary>
		/// Switches every localized string source to the given IETF language tag. The resource set
		/// is fetched, both string classes get the culture, and the thing type names are rebuilt.
		/// An unrecognised tag throws from the culture lookup, after _cultureCode has already
		/// changed.
		/// </summary>
		public static void SetLanguage(string languageCode)
		{
			_cultureCode = languageCode;

			var languageInfo = CultureInfo.GetCultureInfoByIetfLanguageTag(_cultureCode);
			// createIfNotExists and tryParents are both true, so a culture without its own
			// resources falls back to its parent culture or to the neutral resources.
			StoryStringSet = ResourceManager.GetResourceSet(languageInfo, true, true);
            StoryStrings.Culture = languageInfo;
            MenuStrings.Culture = languageInfo;
            
            // Runs after the cultures are set, so anything it reads from the string classes comes
            // in the new language.
            ThingDef.ReinitializeThingTypeNames();

		}
		#endregion Language

		#region Localized String ResourceManagers

		/// <summary>
		/// The resource manager taken from StoryStrings in the constructor; SetLanguage reads
		/// culture-specific sets through it.
		/// </summary>
		public static System.Resources.ResourceManager ResourceManager { get; private set; }

        public static ResourceSet StoryStringSet { get; private set; }
        #endregion

        /// <summary>
        /// Computes both centred draw areas in a 1280x720 windowed back buffer. For full size,
        /// (1280-1104)/2 = 88 and (720-672)/2 = 24, so the area spans x 88..1192 and y 24..696. For
        /// small size, (1280-993)/2 = 143 after integer division, and (720-604)/2 = 58.
        /// </summary>
        void SetupScreenMetrics()
        {           
            graphics.IsFullScreen = false;

            this.IsMouseVisible = true;

			ScreenDrawArea = new Rectangle(0, 0, 1104, 672);
			int extraPixelX = 1280 - ScreenDrawArea.Width;
            int extraPixelY = 720 - ScreenDrawArea.Height;
			ScreenDrawArea.Offset(new Point(extraPixelX / 2, extraPixelY / 2));

			ScreenDrawAreaSmall = new Rectangle(0, 0, 993, 604);
			extraPixelX = 1280 - ScreenDrawAreaSmall.Width;
            extraPixelY = 720 - ScreenDrawAreaSmall.Height;
			ScreenDrawAreaSmall.Offset(new Point(extraPixelX / 2, extraPixelY / 2));
		
			graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;



        }

		#region Overriden Methods
		/// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            ContentProjectDirectory = "Content";
            Content.RootDirectory = ContentProjectDirectory;

			Screen = new Screen(this, graphics, Constants.RoomWidthInTiles, Constants.RoomHeightInTiles);

			_screenSizeSmall = false;
			SetupScreenMetrics();

            GraphicsProvider = new GraphicsProvider(Constants.RoomWidthInPixels, Constants.RoomHeightInPixels);
            SoundPlayer = new SoundPlayer();
            SoundPlayer.SfxEnabled = DebugSettings.SfxEnabled; // have to set sfx here because game settings aren't loaded yet.
            // Added as components so that base.Update updates them on each frame.
            Components.Add(SoundPlayer);
            Components.Add(CustomSongPlayer.Instance);

            // Registered so that code holding only the service provider can reach content and
            // graphics.
            Services.AddService(typeof(IContentService), this);
            Services.AddService(typeof(IGraphicsService), GraphicsProvider);

            RoomViewSize = RoomViewSizes.Full;
            Control.HostGame = this;
            // These static hooks give every control and every actor the same host game and the
            // same graphics provider.
            Actor.GraphicsProvider = GraphicsProvider;

            PlayerOneController = new EntityController(PlayerIndex.One);
            PlayerTwoController = new EntityController(PlayerIndex.Two);
            Components.Add(PlayerOneController);
            Components.Add(PlayerTwoController);
            
            User = new User();
            
            // Loaded before base.Initialize, which calls LoadContent and so starts the scenes;
            // sounds therefore exist before any scene runs.
            TelraNix.Bastille.Audio.Sounds.LoadContent(this, SoundPlayer);

            // Initializes the added components and then calls LoadContent, which enters the first
            // scene.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            // One SpriteBatch is shared by the game, the graphics provider and all controls.
            GraphicsProvider.SpriteBatch = _spriteBatch;
            Control.SpriteBatch = _spriteBatch;

            DebugHud.Font = Content.Load<SpriteFont>("DebugFont");
            GraphicsProvider.LoadContent(this);

            // Both targets are created once. Draw picks one of them by RoomViewSize and scales the
            // result up.
            BackBufferRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, Constants.RoomWidthInPixels, Constants.RoomHeightInPixels);
            BackBufferRenderTargetForEditor = new RenderTarget2D(graphics.GraphicsDevice, Constants.EditorWidthInPixels, Constants.EditorHeightInPixels);

            // Moved here due to usage of graphics in LoadContent
            InitializeScenes();
        }

        /// <summary>
        /// This is called when a player crashes, so the user doesn't need to see the splash 
        /// screen again.
        /// </summary>
        bool _suppressSplashScreen = false;
        public void SuppressSplashScreen()
        {
            _suppressSplashScreen = true;
        }

        /// <summary>
        /// Loads user settings, applies their language, creates the scenes and wires the splash and
        /// credits close events. It then enters the title screen if SuppressSplashScreen was
        /// called, and the splash screen otherwise. The suppress flag is cleared, so it affects
        /// only one call.
        /// </summary>
        public void InitializeScenes()
        {
            User.Settings.Load();

            // If the settings file exists, it will initialize the language from there.
            SetLanguage(User.Settings.Language);

            SceneManager.Initialize();

            SceneManager.SplashScreenInstance.Closed += new EventHandler(SplashScreenInstance_Closed);
            SceneManager.CreditsSceneInstance.Closed += new EventHandler(CreditsSceneInstance_Closed);
            SceneManager.TitleScreenInstance.Logo =
                Content.Load<Texture2D>("Graphics" + Path.DirectorySeparatorChar + "EscapeGoatLogoNew_reduced");
			if (_suppressSplashScreen)
			{
				_suppressSplashScreen = false;
				SceneManager.EnterScene(GameScenes.TitleScreen);
			}
			else
				SceneManager.EnterScene(GameScenes.SplashScreen);
        }

        private void CreditsSceneInstance_Closed(object sender, EventArgs e)
        {
            // if we got to the credits from a custom level, go back to play statistics scene.
            if (SceneManager.ActionSceneInstance.GameState != null)
                SceneManager.EnterScene(GameScenes.PlayStatistics);
            else
                SceneManager.EnterScene(GameScenes.TitleScreen);
        }

        private void SplashScreenInstance_Closed(object sender, EventArgs e)
        {
            SceneManager.EnterScene(GameScenes.TitleScreen);
        }

        /// <summary>
        /// Set at the start of each Update so that code without a GameTime parameter can read this
        /// frame's timing.
        /// </summary>
        public static GameTime GameTimeThisFrame { get; private set; }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // A pending custom room wins over a pending save, and each is attempted only once. The
            // room is wrapped in a new one-room world in the Intro region and opened together with
            // the editor.
            if (CustomRoomToLaunch != null)
            {
                WorldDef customWorld = new WorldDef();
                customWorld.AddRoom(CustomRoomToLaunch, RegionTypes.Intro, 0);

                SceneManager.ActionSceneInstance.SetWorld(customWorld, null, ActionSceneModes.SingleRoomWithEditor);
                SceneManager.EnterScene(GameScenes.Action);

                CustomRoomToLaunch = null;
            }
            else if (CustomSaveToLoad != null)
            {
                try
                {

                    WorldDef world = WorldDef.Load(CustomSaveToLoad[0]);
                    GameState gameState = GameState.Load(CustomSaveToLoad[1]);
                    // Cleared before the results are checked, so a null world or state, like an
                    // exception, is not retried on every frame.
                    CustomSaveToLoad = null;

                    if (gameState != null && world != null)
                    {
                        SceneManager.ActionSceneInstance.SetWorld(world, gameState, ActionSceneModes.FullCampaign);
                        SceneManager.EnterScene(GameScenes.Action);
                    }
                }
                catch (Exception e)
                {
                    CustomSaveToLoad = null;
                    // The error goes to standard error, and the game stays on its current scene.
                    Console.Error.WriteLine("Cannot load the saved game: " + e.Message);
                }
            }

            GameTimeThisFrame = gameTime;

            CheckForGuide();
            // _pausedByGuide is set true only by PauseGameForGuide; while it stays false, the
            // scene runs on every frame.
            if (!_pausedByGuide || !IsActive)
            {
                // The order is SceneManager.Update, then input, then the scene's own Update, then
                // Screen. The cast requires every current scene to be a GameComponent.
                SceneManager.Update();
                SceneManager.CurrentScene.HandleInput();
                
                ((GameComponent)SceneManager.CurrentScene).Update(gameTime);

                Screen.Update();
                
            }

            // Updates the registered components: the sound player, the song player and both
            // controllers.
            base.Update(gameTime);
        }

        private bool _pausedByGuide;

		/// <summary>
		/// Xbox guide mess
		/// </summary>
		[System.Diagnostics.Conditional("XBOX")]
        private void CheckForGuide()
        {
            // Calls to this method exist only when the XBOX symbol is defined; otherwise they are
            // removed. When the guide is hidden, it resumes a game that the guide had paused.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                // If the guide is visible and the game was not already paused.
                if (!_pausedByGuide)
                {
                }
            }
            else
            {
                // If the guide is no longer visible and the game is still paused because of 
                // the guide, then resume the game.
                if (_pausedByGuide)
                {
                    ResumeGame();
                }
            }
        }

		/// <summary>
		/// Marks the game as paused for the guide and stops player one's rumble; like
		/// CheckForGuide, its calls are dropped unless XBOX is defined.
		/// </summary>
		[System.Diagnostics.Conditional("XBOX")]
        private void PauseGameForGuide()
        {
            _pausedByGuide = true;
            PlayerOneController.StopRumble();
        }

        private void ResumeGame()
        {
            _pausedByGuide = false;
		}


		/// <summary>
		/// Full selects the room-size render target; any other value selects the editor-size
		/// target.
		/// </summary>
		internal RoomViewSizes RoomViewSize { get; set; }

        RenderTarget2D CurrentRenderTarget
        {
            get
            {
                return RoomViewSize == RoomViewSizes.Full ? BackBufferRenderTarget : BackBufferRenderTargetForEditor;
            }
        }

        /// <summary>
        /// Ha HA, no more magic numbers! 
        /// </summary>
        public static void BeginSpriteBatch(SpriteBatch spriteBatch)
        {
            // Used for scene drawing: back-to-front layer sorting, non-premultiplied alpha, and
            // point sampling so that pixels stay sharp before the upscale.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw( GameTime gameTime )
		{
            // First pass: the scene draws at native size into the current render target.
            graphics.GraphicsDevice.SetRenderTarget(CurrentRenderTarget);

            GraphicsDevice.Clear( Color.Black );
            BeginSpriteBatch(_spriteBatch);
            // A missing or hidden scene still yields a cleared black frame.
            if (SceneManager.CurrentScene != null && SceneManager.CurrentScene.Visible)
                SceneManager.CurrentScene.Draw(gameTime);

            _spriteBatch.End();


            // Draw to the back buffer now
            graphics.GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);


            // Second pass: the whole target is stretched over Screen.ExpandedViewportArea, with
            // linear filtering in small mode and point sampling otherwise.
            _spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, _filterGraphics ? SamplerState.LinearClamp : SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            _spriteBatch.Draw(CurrentRenderTarget, Screen.ExpandedViewportArea, Color.White);

            _spriteBatch.End();


            base.Draw(gameTime);
		}


        public static string GetProductVersion()
        {
            var asmName = typeof(BastilleGame).Assembly.GetName();
            var ver = asmName.Version;

            return ver.Major + "." + ver.Minor + "." + ver.Build;
        }

        public static string GetBetaRevision()
        {
            var asmName = typeof(BastilleGame).Assembly.GetName();
            var ver = asmName.Version;
            return ver.Revision.ToString();
        }

        public static bool IsBrowser
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Writes the editor-size target as a PNG at its full 528x336 size, with whatever it last
        /// held, whatever RoomViewSize is. It needs Instance to be set and LoadContent to have run.
        /// </summary>
        public static void SaveScreenThumbnail(Stream targetStream )
        {
            RenderTarget2D rt = BastilleGame.Instance.BackBufferRenderTargetForEditor;
            rt.SaveAsPng(targetStream, rt.Width, rt.Height);
        }

        /// <summary>
        /// Opens the custom level page through the shell's open verb; UseShellExecute lets the
        /// system pass the address to the default browser.
        /// </summary>
        public void ShowCustomLevelBrowser()
        {
            System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo("http://www.customlevels.example/levels");
            sInfo.UseShellExecute = true;
            sInfo.Verb = "open";
            System.Diagnostics.Process.Start(sInfo);
        }
		#endregion

		#region IContentService Members

		/// <summary>
		/// Explicit implementation that exposes the game's ContentManager to code resolving
		/// IContentService from Services.
		/// </summary>
		ContentManager IContentService.Content
		{
			get { return this.Content; }
		}
		#endregion
    }
}
