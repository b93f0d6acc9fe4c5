using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib.GameState;
using Nucleus;
using Xunit;

// MonoGame runs one Game at a time in a process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nucleus.Tests
{
    /// <summary>
    /// Runs the real NucleusGame under the X display and drives it, frame by frame, with xdotool
    /// as a user does.
    /// </summary>
    sealed class Script : DrawableGameComponent
    {
        readonly List<Func<bool>> steps = new List<Func<bool>>();
        readonly double timeout;
        DateTime deadline;
        int next;
        Action<Color[]> capture;
        bool waitingForClose;
        Exception failure;

        public bool Done { get; private set; }
        public bool ClosedByGame { get { return waitingForClose; } }
        public TimeSpan Time { get; private set; }
        public new NucleusGame Game { get { return (NucleusGame)base.Game; } }

        public Script(NucleusGame game, double timeout) : base(game)
        {
            this.timeout = timeout;
            DrawOrder = int.MaxValue;
        }

        // Never leaves the test machine's store: isolated storage lives under XDG_DATA_HOME.
        [ModuleInitializer]
        internal static void UseOwnStore()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nucleus-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        }

        public static Script Play(Action<Script> build, bool resume = false, double timeout = 60)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!resume && store.FileExists("suspend.dat"))
                store.DeleteFile("suspend.dat");

            Script script;
            try
            {
                using (NucleusGame game = new NucleusGame())
                {
                    script = new Script(game, timeout);
                    game.Components.Add(script);
                    // The pointer enters the new window, so that it has the mouse's focus.
                    script.Move(-20, -20).Wait(0.1).Move(600, 460).Wait(0.2);
                    build(script);
                    game.Run();
                }
            }
            finally
            {
                ForgetContexts();
            }
            if (script.failure != null)
                ExceptionDispatchInfo.Capture(script.failure).Throw();
            return script;
        }

        /// <summary>
        /// A game initialized and run for one frame, without input, for tests that call its parts.
        /// </summary>
        public static void WithGame(Action<NucleusGame> test)
        {
            try
            {
                using (NucleusGame game = new NucleusGame())
                {
                    game.RunOneFrame();
                    test(game);
                }
            }
            finally
            {
                ForgetContexts();
            }
        }

        // MonoGame deletes a disposed game's GL context in the next game's frame, after SDL has
        // closed it; one game per process is all the game itself needs.
        static void ForgetContexts()
        {
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        public Script Do(Action action)
        {
            steps.Add(() => { action(); return true; });
            return this;
        }

        public Script Until(Func<bool> condition)
        {
            steps.Add(condition);
            return this;
        }

        public Script Wait(double seconds)
        {
            DateTime? end = null;
            steps.Add(() => (end ?? (end = DateTime.Now.AddSeconds(seconds))) <= DateTime.Now);
            return this;
        }

        /// <summary>
        /// Hands the next frame, as drawn, to the check.
        /// </summary>
        public Script Capture(Action<Color[]> check)
        {
            steps.Add(() => { capture = check; return true; });
            steps.Add(() => capture == null);
            return this;
        }

        /// <summary>
        /// The last step: the key must close the game.
        /// </summary>
        public Script ClosesOn(string key)
        {
            steps.Add(() => waitingForClose = true);
            Key(key);
            steps.Add(() => false);
            return this;
        }

        public Script Move(int x, int y)
        {
            return Do(() => Xdo("mousemove", Game.Window.ClientBounds.X + x, Game.Window.ClientBounds.Y + y));
        }

        public Script Click(int x, int y)
        {
            return Move(x, y).Wait(0.05).Do(() => Xdo("mousedown", 1)).Wait(0.15).Do(() => Xdo("mouseup", 1)).Wait(0.1);
        }

        public Script Key(string key)
        {
            return Do(() => Xdo("keydown", key)).Wait(0.15).Do(() => Xdo("keyup", key)).Wait(0.1);
        }

        public static void Xdo(params object[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool");
            foreach (object arg in args)
                info.ArgumentList.Add(arg.ToString());
            using (Process process = Process.Start(info))
                process.WaitForExit();
        }

        // A failure closes the game first, so that the next test's game starts cleanly.
        void Run(Action action)
        {
            if (failure != null)
                return;
            try
            {
                action();
            }
            catch (Exception e)
            {
                failure = e;
                Game.Exit();
            }
        }

        public override void Update(GameTime gameTime)
        {
            Run(() => Step(gameTime));
        }

        void Step(GameTime gameTime)
        {
            Time = gameTime.TotalGameTime;
            if (deadline == default(DateTime))
                deadline = DateTime.Now.AddSeconds(timeout);
            if (DateTime.Now > deadline)
                throw new TimeoutException("Step " + next + " of " + steps.Count + " did not finish; state " + State + "; mouse " + Microsoft.Xna.Framework.Input.Mouse.GetState() + " at " + Game.Window.ClientBounds + ".");

            while (next < steps.Count && steps[next]())
                next++;
            if (next == steps.Count && !Done)
            {
                Done = true;
                Game.Exit();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Run(Capture);
        }

        void Capture()
        {
            if (capture != null)
            {
                Color[] frame = new Color[800 * 480];
                GraphicsDevice.GetBackBufferData(frame);
                Action<Color[]> check = capture;
                capture = null;
                check(frame);
            }
        }

        /// <summary>
        /// The pixels of a captured frame inside the given rectangle.
        /// </summary>
        public static IEnumerable<Color> Pixels(Color[] frame, int x, int y, int width, int height)
        {
            return Enumerable.Range(y, height).SelectMany(row => Enumerable.Range(x, width).Select(column => frame[row * 800 + column]));
        }

        public IGSManager Manager { get { return (IGSManager)Game.Services.GetService(typeof(IGSManager)); } }
        public string State { get { return Manager.State; } }
        public GameplayState Gameplay { get { return (GameplayState)Manager.GetState("Gameplay"); } }
        public OrbManager Orbs { get { return Field<OrbManager>(Gameplay, "OManager"); } }
        public NucRings Rings { get { return Field<NucRings>(Gameplay, "nucRings"); } }
        public string ScoreText { get { return Field<StringBuilder>(Gameplay, "scoreString").ToString(); } }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }

    static class Boards
    {
        public static readonly Color Red = new Color(255, 16, 16);
        public static readonly Color Green = new Color(16, 255, 16);
        public static readonly Color Blue = new Color(16, 16, 255);
        public static readonly Color Magenta = new Color(255, 16, 255);

        /// <summary>
        /// A board in the suspend file's form: orb i of the list sits in the given space.
        /// </summary>
        public static StreamReader Board(int score, params (nucOrbState State, Color Color, int Ring, int Space)[] orbs)
        {
            int[] anchors = new int[32];
            for (int i = 0; i < 32; i++)
                anchors[i] = -1;
            for (int i = 0; i < orbs.Length; i++)
                anchors[orbs[i].Ring * 8 + orbs[i].Space] = i;

            StringBuilder text = new StringBuilder();
            text.AppendLine(score.ToString()).AppendLine("0");
            foreach (int anchor in anchors)
                text.AppendLine(anchor.ToString());
            text.AppendLine(orbs.Length.ToString());
            foreach (var orb in orbs)
            {
                foreach (object value in new object[] { orb.State, 0, 0, 0, orb.Color.R, orb.Color.G, orb.Color.B,
                    orb.Ring, orb.Space, orb.Ring, orb.Space, false, 0 })
                    text.AppendLine(value.ToString());
            }
            return new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text.ToString())));
        }

        /// <summary>
        /// Every space taken, and no group that reaches ring 0; the orb in ring 0 space 0 is about
        /// to settle, and the one in ring 3 space 7 is in the given state.
        /// </summary>
        public static StreamReader Full(nucOrbState last = nucOrbState.Stable)
        {
            var orbs = new List<(nucOrbState, Color, int, int)>();
            for (int ring = 0; ring < 4; ring++)
                for (int space = 0; space < 8; space++)
                    orbs.Add((ring == 0 && space == 0 ? nucOrbState.Unstable : ring == 3 && space == 7 ? last : nucOrbState.Stable, ring == 0 ? Red : ring == 1 ? Green : Blue, ring, space));
            return Board(0, orbs.ToArray());
        }

        /// <summary>
        /// A red group from ring 0 through ring 1 to ring 2 at space 0; the ring 0 orb is about to
        /// settle. Ring 2 space 0 is drawn at (400, 345).
        /// </summary>
        public static StreamReader RedGroup()
        {
            return Board(0, (nucOrbState.Unstable, Red, 0, 0), (nucOrbState.Stable, Red, 1, 0), (nucOrbState.Stable, Red, 2, 0));
        }
    }
}
