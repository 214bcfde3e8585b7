namespace TelraNix.Bastille {
    /// <summary>
    /// Manages the game scenes.
    /// </summary>
    static class SceneManager {
        /// <summary>
        /// The Action Scene.
        /// </summary>
        public static Bastille.Actors.ActionScene ActionSceneInstance { get; private set; }

        /// <summary>
        /// The World Editor.
        /// </summary>
        public static Bastille.Editor.WorldEditor WorldEditorInstance { get; private set; }

        /// <summary>
        /// The Title Screen.
        /// </summary>
        public static TitleScreen TitleScreenInstance { get; private set; }

        /// <summary>
        /// The Splash Screen.
        /// </summary>
        public static SplashScreen SplashScreenInstance { get; private set; }

        /// <summary>
        /// The Credits screen.
        /// </summary>
        public static CreditsScene CreditsSceneInstance { get; private set; }

        /// <summary>
        /// The play statistics screen.
        /// </summary>
        public static PlayStatisticsScene PlayStatisticsSceneInstance { get; private set; }


        /// <summary>
        /// Sets the current game scene, i.e., screen.
        /// </summary>
        /// <param name="newScene">The new scene.</param>
        public static void EnterScene(GameScenes newScene) {
            Engine.Control nextScene = null;

            switch(newScene) {
                case GameScenes.TitleScreen:
                    nextScene = TitleScreenInstance;
                    break;
                case GameScenes.Action:
                    nextScene = ActionSceneInstance;
                    break;
                case GameScenes.Editor:
                    nextScene = WorldEditorInstance;
                    break;
                case GameScenes.SplashScreen:
                    nextScene = SplashScreenInstance;
                    break;
                case GameScenes.Credits:
                    nextScene = CreditsSceneInstance;
                    break;
                case GameScenes.PlayStatistics:
                    nextScene = PlayStatisticsSceneInstance;
                    break;
                default:
                    break;
            }

            if((_nextScene != nextScene) && (_currentScene != nextScene)) {
                _transitionTimer = TransitionTime;
                _nextScene = nextScene;
            }
        }

        /// <summary>
        /// Loads initial scenes into memory.
        /// </summary>
        public static void Initialize() {
            TitleScreenInstance = new TitleScreen();
            TitleScreenInstance.Initialize();

            ActionSceneInstance = new Bastille.Actors.ActionScene();
            ActionSceneInstance.Initialize();

            WorldEditorInstance = new Bastille.Editor.WorldEditor();
            WorldEditorInstance.Initialize();

            SplashScreenInstance = new SplashScreen();
            SplashScreenInstance.Initialize();

            CreditsSceneInstance = new CreditsScene();
            CreditsSceneInstance.Initialize();

            PlayStatisticsSceneInstance = new PlayStatisticsScene();
            PlayStatisticsSceneInstance.Initialize();
        }

        /// <summary>
        /// Instance of the currently-running screen.
        /// </summary>
        public static Engine.Control CurrentScene {
            get {
                return _currentScene;
            }
        }

        /// <summary>
        /// Changes to the new scene over a short time.
        /// </summary>
        public static void Update() {
            if(_nextScene != null) {
                if(_currentScene != null) {
                    _currentScene.Visible = false;
                }
                _transitionTimer--;

                if(_transitionTimer < 0 || _currentScene == null) {
                    // Transition complete.
                    if(_currentScene != null) {
                        _currentScene.Close();
                    }
                    _currentScene = _nextScene;
                    _currentScene.Focus();
                    _nextScene = null;
                }
            }
        }

        private static Engine.Control _currentScene;
        private static Engine.Control _nextScene;
        private static readonly int TransitionTime = 5;
        private static int _transitionTimer;

    }
}
