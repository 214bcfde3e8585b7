using System;
using Microsoft.Xna.Framework.GamerServices;

namespace TelraNix.Bastille {
    /// <summary>
    /// Starts the game.
    /// </summary>
    static class Program {
        /// <summary>
        /// Runs the game: "--level CODE" plays the room of a room code alone, "--load WORLD SAVE"
        /// resumes a saved game (not in the trial). A crash shows the crash screen.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            // The crashed game is not disposed: a second game runs only beside a live first one.
            try {
                var game = new BastilleGame();
                // Too few arguments or an unknown first argument are ignored, and the game starts
                // normally.
                if(args.Length >= 2 && args[0] == "--level") {
                    try {
                        // Only a FormatException is handled here. After a bad room code the game
                        // still runs from its usual start.
                        game.StartInCustomLevel(args[1]);
                    }
                    catch(FormatException e) {
                        Console.Error.WriteLine("Not a room code: " + e.Message);
                    }
                }
                else if(args.Length >= 3 && args[0] == "--load") {
                    // The trial check comes first, so no saved world is read in the trial.
                    if(Guide.IsTrialMode) {
                        Console.Error.WriteLine("Loading a saved game needs the full game.");
                    }
                    else if(!game.StartFromSavedGame(args[1], args[2])) {
                        Console.Error.WriteLine("Not a save of that world: " + args[2]);
                    }
                }
                // Run is reached whether or not an option succeeded.
                game.Run();
            }
            catch(Exception e) {
                // Any exception from building, starting or running the game lands here, including
                // one thrown by the level or load options.
                using(var crashGame = new CrashDebugGame(e)) {
                    crashGame.Run();
                }
            }
        }
    }

    /// <summary>
    /// Manages the game scenes.
    /// </summary>
    static class SceneManager {
        /// <summary>
        /// The Action Scene.
        /// </summary>
        public static Bastille.Action.ActionScene ActionSceneInstance { get; private set; }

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
        public static Scenes.SplashScreen SplashScreenInstance { get; private set; }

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
            // A scene with no case stays null. If both a next and a current scene exist, null
            // passes the check below and clears the pending switch.
            Controls.Control nextScene = null;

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

            // Asking again for the scene that is already pending or current does nothing, so the
            // timer is not restarted.
            if((_nextScene != nextScene) && (_currentScene != nextScene)) {
                // Update counts the timer down and switches once it drops below zero. From 5, that
                // is the sixth Update after this call.
                _transitionTimer = TransitionTime;
                _nextScene = nextScene;
            }
        }

        /// <summary>
        /// Loads initial scenes into memory.
        /// </summary>
        public static void Initialize() {
            // Every scene is created and initialized here, before any EnterScene can hand one out.
            TitleScreenInstance = new TitleScreen();
            TitleScreenInstance.Initialize();

            ActionSceneInstance = new Bastille.Action.ActionScene();
            ActionSceneInstance.Initialize();

            WorldEditorInstance = new Bastille.Editor.WorldEditor();
            WorldEditorInstance.Initialize();

            SplashScreenInstance = new Scenes.SplashScreen();
            SplashScreenInstance.Initialize();

            CreditsSceneInstance = new CreditsScene();
            CreditsSceneInstance.Initialize();

            PlayStatisticsSceneInstance = new PlayStatisticsScene();
            PlayStatisticsSceneInstance.Initialize();
        }

        /// <summary>
        /// Instance of the currently-running screen.
        /// </summary>
        public static Controls.Control CurrentScene {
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
                    // The outgoing scene is hidden on every Update while a switch is pending.
                    _currentScene.Visible = false;
                }
                _transitionTimer--;

                // With no current scene, as on the very first entry, the switch happens on the
                // first Update.
                if(_transitionTimer < 0 || _currentScene == null) {
                    // Transition complete.
                    if(_currentScene != null) {
                        // The old scene is closed before the new one is focused.
                        _currentScene.Close();
                    }
                    _currentScene = _nextScene;
                    _currentScene.Focus();
                    _nextScene = null;
                }
            }
        }

        private static Controls.Control _currentScene;
        private static Controls.Control _nextScene;
        private static readonly int TransitionTime = 5;
        private static int _transitionTimer;

    }
}
