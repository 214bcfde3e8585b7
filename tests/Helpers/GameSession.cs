using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace TelraNix.Bastille.Tests.Helpers
{
    /// <summary>
    /// The real game, started once for all the tests that need a window (MonoGame runs one game
    /// per process), on its own thread under the X display the tests run in. Tests run code on the
    /// game's thread between frames, wait for frames, and press keys as a user does (xdotool).
    /// Settings and saves go to a folder of their own. Needs an X display and, without a sound
    /// device, ALSOFT_DRIVERS=null in the environment (as .ci/run sets).
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        /// <summary>
        /// Filled from the test threads and drained only on the game's thread, by Pump.
        /// </summary>
        private readonly ConcurrentQueue<System.Action> _work = new ConcurrentQueue<System.Action>();
        private readonly ManualResetEventSlim _started = new ManualResetEventSlim();
        private readonly Thread _thread;
        private Exception _crash;

        /// <summary>
        /// The process ID in the folder name keeps concurrent test runs from sharing settings and
        /// saves.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "bastille-tests-" + Process.GetCurrentProcess().Id);

        /// <summary>
        /// The game keeps its settings, saves and logs in the tests' own folder.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTestDataFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }

        public GameSession()
        {
            // Running as a background thread keeps a game that never exits from holding the test
            // process open.
            _thread = new Thread(RunGame) { IsBackground = true };
            _thread.Start();
            // _started is also set when the game fails to start, so _crash has to be checked here
            // as well as the wait.
            if (!_started.Wait(TimeSpan.FromSeconds(60)) || _crash != null)
                throw new InvalidOperationException("The game did not start (run the tests under an X display, with ALSOFT_DRIVERS=null where there is no sound device)", _crash);
        }

        public BastilleGame Game { get; private set; }

        public long Frame { get; private set; }

        /// <summary>
        /// Run on the game's thread every frame, after the work of the tests (set through Do).
        /// </summary>
        public System.Action EveryFrame { get; set; }

        private void RunGame()
        {
            try
            {
                Game = new BastilleGame();
                // The Pump is added before Run so that it updates from the very first frame.
                Game.Components.Add(new Pump(this));
                Game.Run();
            }
            catch (Exception e)
            {
                // _crash is set before _started so the waiting constructor sees the failure.
                _crash = e;
                _started.Set();
            }
        }

        private sealed class Pump : GameComponent
        {
            private readonly GameSession _session;

            public Pump(GameSession session) : base(session.Game)
            {
                _session = session;
            }

            public override void Update(GameTime gameTime)
            {
                _session.Frame++;
                _session._started.Set();
                // Only the work queued before this frame: one step of a test per frame.
                System.Action work;
                // The count is taken first, so work queued while this loop runs, including work
                // queued by the work itself, waits for the next frame.
                for (int count = _session._work.Count; count > 0 && _session._work.TryDequeue(out work); count--)
                    work();
                // Runs after the queued work, so state set through Do is in place before this
                // frame's EveryFrame.
                if (_session.EveryFrame != null)
                    _session.EveryFrame();
            }
        }

        /// <summary>
        /// Runs code on the game's thread before the next frame and gives its result.
        /// </summary>
        public T Do<T>(Func<T> code)
        {
            T result = default(T);
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                _work.Enqueue(() =>
                {
                    // The exception is caught so the game loop keeps running; it is thrown again
                    // on the test thread, wrapped.
                    try { result = code(); }
                    catch (Exception e) { failure = e; }
                    done.Set();
                });
                // _crash is null here unless the game failed to start.
                if (!done.Wait(TimeSpan.FromSeconds(30)))
                    throw new TimeoutException("The game stopped running: " + _crash);
            }
            if (failure != null)
                throw new Exception("Failed on the game's thread", failure);
            return result;
        }

        public void Do(System.Action code)
        {
            Do(() => { code(); return 0; });
        }

        public void WaitFrames(int frames)
        {
            // Each Do takes one frame, so this loop checks the frame count once per frame rather
            // than spinning freely.
            long until = Do(() => Frame) + frames;
            while (Do(() => Frame) < until) { }
        }

        /// <summary>
        /// Waits until the condition holds on the game's thread; fails after the frames given.
        /// </summary>
        public void WaitUntil(Func<bool> condition, int maxFrames, string what)
        {
            // Each pass costs two Do calls, so the condition is checked about every other frame.
            // The test fails only once more than maxFrames frames have passed.
            long until = Do(() => Frame) + maxFrames;
            while (!Do(condition))
            {
                if (Do(() => Frame) > until)
                    Assert.Fail("Not reached within " + maxFrames + " frames: " + what);
            }
        }

        /// <summary>
        /// Holds a key for a few frames, as a user's key press (xdotool key names).
        /// </summary>
        public void Press(string key)
        {
            // With KeyDown's own 2 frames, the key is held about 6 frames. After release, 5 frames
            // pass before the next step.
            KeyDown(key);
            WaitFrames(4);
            KeyUp(key);
            WaitFrames(3);
        }

        /// <summary>
        /// Types the text as keystrokes, which reach the game as the window's text input.
        /// </summary>
        public void Type(string text)
        {
            // The delay is in milliseconds between keystrokes.
            Xdotool("type --delay 20 \"" + text + "\"");
            WaitFrames(3);
        }

        public void KeyDown(string key)
        {
            // The 2 frames let the game see the key before the test carries on.
            Xdotool("keydown " + key);
            WaitFrames(2);
        }

        public void KeyUp(string key)
        {
            Xdotool("keyup " + key);
            WaitFrames(2);
        }

        private static void Xdotool(string arguments)
        {
            // Waits for xdotool to finish, so the key event has been sent before the frames are
            // counted.
            using (var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
                process.WaitForExit();
        }

        public static T Field<T>(object owner, string name)
        {
            // Looks only on the object's runtime type, so a private field declared in a base class
            // is not found.
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Goes to the title, opens its menu ("Press Start") and moves the cursor to an item.
        /// </summary>
        public void OpenTitleMenuAt(string item)
        {
            Do(() => SceneManager.EnterScene(GameScenes.TitleScreen));
            WaitUntil(() => SceneManager.CurrentScene is TitleScreen, 600, "the title screen");
            WaitFrames(70);
            // Return is pressed only while _startPressed is false, so a title that already shows
            // its menu is not pressed again.
            if (!Do(() => Field<bool>(SceneManager.TitleScreenInstance, "_startPressed")))
                Press("Return");
            MoveMenuCursorTo(Do(() => Field<Controls.MenuControl>(SceneManager.TitleScreenInstance, "_mainMenuViewer")), item);
        }

        /// <summary>
        /// Presses Down until the menu's cursor is on the item.
        /// </summary>
        public void MoveMenuCursorTo(Controls.MenuControl menu, string item)
        {
            // Gives up after 21 presses, or as soon as the menu loses focus.
            for (int presses = 0; Do(() => menu.CurrentMenuItem.Text) != item; presses++)
            {
                if (presses > 20 || !Do(() => menu.HasFocus))
                    Assert.Fail("Cannot reach the menu item " + item + "; the cursor is on " + Do(() => menu.CurrentMenuItem.Text));
                Press("Down");
            }
        }

        public void Dispose()
        {
            // Game is null when construction failed; then nothing is left to exit.
            if (Game != null)
                Do(() => Game.Exit());
            _thread.Join(TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>
    /// xUnit creates one GameSession for the whole collection and does not run the collection's
    /// tests in parallel.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameSession>
    {
    }
}
