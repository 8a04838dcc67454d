/*
 * A GameComponent, Hook, empties a queue of actions on every game update. OnGame queues code there
 * and blocks until it has run, so tests read and change game state only between frames. WaitFor
 * polls a condition through OnGame, and Press holds then releases a button of an SDL virtual
 * controller for several frames so Controller sees an edge. Saves go to a folder cleared at Start,
 * and Field reads private state by reflection. The assembly attributes run tests one at a time,
 * with collections named Start first and Exit last.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Picbox.Tests.ExitLast", "Picbox.Tests")]

namespace Picbox.Tests
{
    // Runs one Picbox for the whole test run on a thread of its own, with a virtual gamepad on
    // PlayerIndex.One, and lets the tests press buttons and look at the game between frames.
    static class GameDriver
    {
        /// <summary>
        /// The values follow SDL's game controller button numbering, which the virtual controller
        /// attached in Start uses.
        /// </summary>
        public enum Pad { A = 0, B = 1, X = 2, Back = 4, Start = 6, Up = 11, Down = 12, Left = 13, Right = 14 }

        const string SDL = "libSDL2-2.0.so.0";
        [DllImport(SDL)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte down);

        /// <summary>
        /// Test threads fill this queue; Hook empties it on the game thread.
        /// </summary>
        static readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
        /// <summary>
        /// Counts game updates. It is read and written with Interlocked because test threads read
        /// it while the game thread increments it.
        /// </summary>
        static long frames;
        static IntPtr pad;
        static Thread thread;
        public static bool Exited;
        public static readonly string SaveFolder = Path.Combine(AppContext.BaseDirectory, "saves");

        class Hook : GameComponent
        {
            public Hook(Game game) : base(game) { }
            public override void Update(GameTime gameTime)
            {
                // The frame is counted before the queued actions run, so Frames measures whole
                // updates.
                Interlocked.Increment(ref frames);
                while (actions.TryDequeue(out Action a)) a();
            }
        }

        public static void Start()
        {
            // Only the first call starts the game. Every later test reuses it, so tests must clear
            // the state they depend on themselves.
            if (thread != null)
                return;
            if (Directory.Exists(SaveFolder))
                Directory.Delete(SaveFolder, true);
            // Set before the game thread is created, so everything the game saves lands under
            // SaveFolder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            thread = new Thread(() =>
            {
                using (global::Picbox.Picbox game = new global::Picbox.Picbox())
                {
                    game.Components.Add(new Hook(game));
                    game.Run();
                }
                Exited = true;
            });
            thread.Start();
            // WaitFor only queues work once Global.root exists, and Global.fade being set is taken
            // as the sign that the game has finished loading.
            WaitFor(() => Global.fade != null, 60);
            // Attaches a virtual controller with 6 axes, 15 buttons and no hats, and opens it.
            // This runs between frames on the game thread.
            OnGame(() => pad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0)));
            // Lets the game see the new controller before any test presses a button.
            Frames(5);
        }

        public static T OnGame<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            actions.Enqueue(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            // If no frame runs within 30 s, the game thread has stopped or hung. The test fails
            // here rather than waiting forever.
            if (!done.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("the game stopped running frames");
            // The game thread's exception becomes the inner exception, so the failing test shows
            // where it came from.
            if (error != null)
                throw new Exception("on the game thread", error);
            return result;
        }

        public static void OnGame(Action a)
        {
            OnGame(() => { a(); return true; });
        }

        public static void WaitFor(Func<bool> condition, double seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Each check waits for one Hook update, then sleeps 20 ms before the next one, until
            // the deadline passes.
            while (!(Global.root != null && OnGame(condition)))
            {
                if (DateTime.Now > end)
                    throw new XunitException("timed out waiting for the game");
                Thread.Sleep(20);
            }
        }

        public static void Frames(int n)
        {
            // Example: with the counter at 100, Frames(2) waits until it reaches 102.
            long end = Interlocked.Read(ref frames) + n;
            WaitFor(() => Interlocked.Read(ref frames) >= end);
        }

        /// <summary>
        /// Three frames held, then three released, make Controller.Update read both states. That
        /// gives one edge per Press, and about 50 ms at 60 fps stays well below the 400 ms first
        /// menu repeat, so a held direction moves only one step.
        /// </summary>
        public static void Hold(Pad button, int frames = 3) { OnGame(() => SDL_JoystickSetVirtualButton(pad, (int)button, 1)); Frames(frames); }
        public static void Release(Pad button) { OnGame(() => SDL_JoystickSetVirtualButton(pad, (int)button, 0)); Frames(3); }

        public static void Press(Pad button, int times = 1)
        {
            for (int i = 0; i < times; i++)
            {
                Hold(button);
                Release(button);
            }
        }

        public static T Field<T>(object o, string name)
        {
            // Walks up the base types, because GetType().GetField does not return private fields
            // declared in a base class.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public static Screen Current { get { return OnGame(() => Global.root.currentScreen); } }

        // Waits until the screen of type T has faded in and runs.
        public static T WaitForScreen<T>(double seconds = 30) where T : Screen
        {
            WaitFor(() => Global.root.currentScreen is T && !Global.fade.isWorking(), seconds);
            return (T)Current;
        }

        // A new title screen, then its main menu with the local profile signed in.
        public static TitleScreen MainMenu()
        {
            Start();
            // If a profile is already signed in from an earlier test, a new title screen is faded
            // in. Otherwise the one the game is showing is used.
            if (OnGame(() => Global.controller.gamer != null))
                OnGame(() => Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0", false), false));
            TitleScreen title = WaitForScreen<TitleScreen>(60);
            // Start is pressed only once the logo has reached its target.
            WaitFor(() => Field<Vector2>(title, "logoPos").X == Field<Vector2>(title, "logoPosTarget").X);
            Press(Pad.Start);
            WaitFor(() => Field<TitleScreen.CurrentMenu>(title, "currentMenu") == TitleScreen.CurrentMenu.MainMenu);
            return title;
        }

        // Opens a puzzle of a set the way the puzzle select screen does, and waits until it can be played.
        public static GameScreen OpenPuzzle(string set, int number)
        {
            MainMenu();
            // Builds a path such as Content\Data\Trial\0, with backslashes as the game's own data
            // paths use.
            OnGame(() => Global.fade.startFade(new GameScreen(Global.Content, Global.GraphicsDevice, "",
                new PuzzleTemp("Content\\Data\\" + set + "\\" + number, number, set, "Content\\Data\\" + set + "\\", null)), true));
            GameScreen game = WaitForScreen<GameScreen>(60);
            WaitFor(() => GridState(game) == "Running");
            return game;
        }

        public static string GridState(GameScreen game)
        {
            return Field<object>(Field<object>(game, "grid"), "currentGridState").ToString();
        }

        // Runs the action with the console's output captured, and returns what was printed.
        public static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            // Synchronized, because the game thread may print while the test thread is capturing.
            Console.SetOut(TextWriter.Synchronized(printed));
            try { action(); }
            finally { Console.SetOut(console); }
            return printed.ToString();
        }

        // Moves the title screen's selection to the entry and presses A.
        public static void Choose(TitleScreen title, string entry)
        {
            string[] menu = Field<string[]>(title, "menu");
            int target = Array.IndexOf(menu, entry);
            Assert.True(target >= 0, entry + " is not in the menu: " + string.Join(", ", menu));
            // Presses Down until the selection matches the entry. Each Press moves exactly one
            // step.
            while (Field<int>(title, "currentSelection") != target)
                Press(Pad.Down);
            Press(Pad.A);
        }

        public static string SavedFile(string container, string file)
        {
            return Path.Combine(SaveFolder, container, file);
        }

        /// <summary>
        /// The container the game writes to. AnOlderSaveIsConverted writes its older save under the
        /// same name without the trailing 2.
        /// </summary>
        public static string Container { get { return "Picbox_Trial_" + Environment.UserName + "2"; } }

        public static T Read<T>(string container, string file)
        {
            using (FileStream stream = File.OpenRead(SavedFile(container, file)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void Write<T>(string container, string file, T data)
        {
            Directory.CreateDirectory(Path.Combine(SaveFolder, container));
            using (FileStream stream = File.Create(SavedFile(container, file)))
                new XmlSerializer(typeof(T)).Serialize(stream, data);
        }

        // Opens the trial's puzzle select screen from the main menu as a player does.
        public static PuzzleSelectScreen OpenTrialSelect()
        {
            Choose(MainMenu(), "Play PicBox");
            WaitForScreen<TrialSplash>();
            Press(Pad.A);
            return WaitForScreen<PuzzleSelectScreen>();
        }

        // Opens the trial's first puzzle, the heart, from the main menu as a player does.
        public static GameScreen OpenHeart()
        {
            OpenTrialSelect();
            Press(Pad.A);
            GameScreen game = WaitForScreen<GameScreen>(60);
            WaitFor(() => GridState(game) == "Running");
            return game;
        }

        // Removes the heart's nine blocks, and on the way hits one of its picture blocks if asked.
        public static void SolveHeart(GameScreen game, bool mistake)
        {
            Press(Pad.A);
            Press(Pad.Right);
            if (mistake)
                Press(Pad.A);
            // Cursor moves and A presses that visit the heart's remaining blocks. With mistake
            // set, the extra A lands on a picture block.
            foreach (Pad p in new[] { Pad.Right, Pad.A, Pad.Right, Pad.Right, Pad.A, Pad.Down, Pad.Down, Pad.Down, Pad.A,
                Pad.Down, Pad.A, Pad.Left, Pad.A, Pad.Left, Pad.Left, Pad.A, Pad.Left, Pad.A, Pad.Up, Pad.A })
                Press(p);
            WaitForResults(game);
        }

        public static void WaitForResults(GameScreen game)
        {
            WaitFor(() => GridState(game) == "ShowResults");
            // Waits for the grid's saved flag and an idle SaveDevice, so the results file is on
            // disk before a test reads it.
            WaitFor(() => Field<bool>(Field<object>(game, "grid"), "saved") && !Global.SaveDevice.IsBusy);
        }

        public static void DeleteSaved(string container, string file)
        {
            if (File.Exists(SavedFile(container, file)))
                File.Delete(SavedFile(container, file));
        }
    }

    public class ExitLast : ITestCollectionOrderer
    {
        public System.Collections.Generic.IEnumerable<ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<ITestCollection> collections)
        {
            // Collections whose names contain Exit run last and those containing Start run first.
            // OrderBy is stable, so the rest keep their order.
            return collections.OrderBy(c => c.DisplayName.Contains("Exit") ? 2 : c.DisplayName.Contains("Start") ? 0 : 1);
        }
    }
}
