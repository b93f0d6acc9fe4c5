/*
 * These xUnit tests check what the library's users can rely on: the state manager's call order,
 * the oscillator's bouncing, keyed value curves, the 2D camera's matrices, touch events and the
 * FPS counter. Most tests build a bare Game in a using block and call Update or Draw by hand with
 * a chosen elapsed time. The touch and FPS tests run through the Script helper instead, which
 * supplies a running game. RecordingState writes every call into one shared list, so the order of
 * calls across several states can be checked as a single sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using GameLib;
using GameLib.Benchmarks;
using GameLib.Camera;
using GameLib.GameState;
using GameLib.Input;
using Xunit;

namespace Nucleus.Tests
{
    /// <summary>
    /// What the library does, through the members its users call.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Each override only appends "name.Method" to the shared log and never calls the base, so
        /// the log shows exactly which members the manager called, on which state and in what
        /// order.
        /// </summary>
        class RecordingState : GameState
        {
            readonly string name;
            readonly List<string> log;

            public RecordingState(Game game, string name, List<string> log) : base(game)
            {
                this.name = name;
                this.log = log;
            }

            public override void Initialize() { log.Add(name + ".Initialize"); }
            public override void Enter() { log.Add(name + ".Enter"); }
            public override void Exit() { log.Add(name + ".Exit"); }
            public override void LoadContent() { log.Add(name + ".LoadContent"); }
            public override void UnloadContent() { log.Add(name + ".UnloadContent"); }
            public override void Update(GameTime time) { log.Add(name + ".Update"); }
            public override void Draw(GameTime time) { log.Add(name + ".Draw"); }
        }

        /// <summary>
        /// Total game time stays zero; only the elapsed span changes between calls, so each Update
        /// advances time by exactly the given seconds.
        /// </summary>
        static GameTime Elapsed(double seconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void TheStateManagerChangesStatesAndDrivesOnlyTheCurrentOne()
        {
            using (Game game = new Game())
            {
                List<string> log = new List<string>();
                GameStateManager manager = new GameStateManager(game);
                // The manager is used through IGSManager for everything except Update and Draw,
                // which are called on the concrete type.
                IGSManager gsm = manager;
                RecordingState a = new RecordingState(game, "A", log);
                RecordingState b = new RecordingState(game, "B", log);
                gsm.AddState("A", a);
                gsm.AddState("B", b);

                gsm.Initialize();
                gsm.LoadContent();
                // No state is current yet, so this Update adds nothing to the log.
                manager.Update(Elapsed(0.1));
                gsm.ChangeState("A");
                // Switching from A to B logs A.Exit before B.Enter.
                gsm.ChangeState("B");
                manager.Update(Elapsed(0.1));
                manager.Draw(Elapsed(0.1));
                // UnloadContent reaches every added state, including A, which is no longer
                // current.
                gsm.UnloadContent();

                Assert.Equal(new[] { "A.Initialize", "B.Initialize", "A.LoadContent", "B.LoadContent", "A.Enter", "A.Exit", "B.Enter",
                    "B.Update", "B.Draw", "A.UnloadContent", "B.UnloadContent" }, log);
                // State is the name of the current state, GetState() with no argument returns that
                // state, and GetState(name) looks one up by name.
                Assert.Equal("B", gsm.State);
                Assert.Same(b, gsm.GetState());
                Assert.Same(a, gsm.GetState("A"));
            }
        }

        [Fact]
        public void TheOscillatorBouncesBetweenZeroAndOneAndStopsWhenPaused()
        {
            using (Game game = new Game())
            {
                // With speed 1, each 0.6 s step moves the value by 0.6.
                Oscillator oscillator = new Oscillator(game, 1f);
                IOscillator osc = oscillator;
                int ones = 0, zeros = 0;
                osc.BounceOne += () => ones++;
                osc.BounceZero += () => zeros++;

                oscillator.Update(Elapsed(0.6));
                Assert.Equal(0.6f, oscillator.Value, 4);
                // 0.6 + 0.6 = 1.2 overshoots one by 0.2 and comes back to 1 - 0.2 = 0.8, raising
                // BounceOne once.
                oscillator.Update(Elapsed(0.6));
                Assert.Equal(0.8f, oscillator.Value, 4);
                Assert.Equal(1, ones);
                // Sin and Cos take the current value as an angle in radians.
                Assert.Equal((float)Math.Sin(0.8), osc.Sin(), 4);
                Assert.Equal((float)Math.Cos(0.8), osc.Cos(), 4);

                osc.Paused = true;
                oscillator.Update(Elapsed(0.6));
                Assert.Equal(0.8f, oscillator.Value, 4);

                osc.Paused = false;
                // Falling from 0.8 gives 0.2, then 0.2 - 0.6 = -0.4; the value ends at exactly 0
                // and BounceZero is raised once.
                oscillator.Update(Elapsed(0.6));
                oscillator.Update(Elapsed(0.6));
                Assert.Equal(0f, oscillator.Value);
                Assert.Equal(1, zeros);
                Assert.Equal(0f, osc.Sin());
                Assert.Equal(1f, osc.Cos());
            }
        }

        [Fact]
        public void KeyedCurvesKeepKeysSortedInterpolateAndClamp()
        {
            KeyedFloat floats = new KeyedFloat();
            // A curve with no keys returns the type's default value: 0, Color.Black or
            // Vector2.Zero.
            Assert.Equal(0f, floats.GetValueAt(1, KeySmoothingMode.Linear));
            floats.Add(4, 30);
            floats.Add(0, 10);
            // The keys were added out of order but are used sorted: between key 0 (10) and key 4
            // (30), time 1 gives 10 + 20 * 1/4 = 15.
            Assert.Equal(15f, floats.GetValueAt(1, KeySmoothingMode.Linear));
            // With no smoothing, the value of the nearest key at or before the time is returned.
            Assert.Equal(10f, floats.GetValueAt(1, KeySmoothingMode.None));
            // Times before the first key or after the last one clamp to that key's value.
            Assert.Equal(10f, floats.GetValueAt(-5, KeySmoothingMode.Linear));
            Assert.Equal(30f, floats.GetValueAt(9, KeySmoothingMode.Linear));

            KeyedColor colors = new KeyedColor();
            Assert.Equal(Color.Black, colors.GetValueAt(1, KeySmoothingMode.Linear));
            colors.Add(2, new Color(200, 0, 0));
            colors.Add(0, new Color(0, 0, 200));
            // Time 0.5 lies a quarter of the way from key 0 to key 2, so the result equals
            // Color.Lerp with t = 0.25.
            Assert.Equal(Color.Lerp(new Color(0, 0, 200), new Color(200, 0, 0), 0.25f), colors.GetValueAt(0.5f, KeySmoothingMode.Linear));
            Assert.Equal(new Color(0, 0, 200), colors.GetValueAt(1.5f, KeySmoothingMode.None));
            Assert.Equal(new Color(200, 0, 0), colors.GetValueAt(3, KeySmoothingMode.Linear));

            KeyedVector2 vectors = new KeyedVector2();
            Assert.Equal(Vector2.Zero, vectors.GetValueAt(1, KeySmoothingMode.Linear));
            vectors.Add(3, new Vector2(10, 20));
            vectors.Add(1, new Vector2(0, 0));
            // Keys 1 and 3 give a halfway point at time 2: (5, 10).
            Assert.Equal(new Vector2(5, 10), vectors.GetValueAt(2, KeySmoothingMode.Linear));
            Assert.Equal(Vector2.Zero, vectors.GetValueAt(2, KeySmoothingMode.None));
            Assert.Equal(Vector2.Zero, vectors.GetValueAt(0, KeySmoothingMode.Linear));
        }

        [Fact]
        public void TheCameraBuildsItsProjectionAndDrawTransformWithAndWithoutFlipY()
        {
            using (Game game = new Game())
            {
                // On an 800 by 600 screen the half size is (400, 300).
                ICamera2D camera = new Camera2D(game, 800, 600, false);
                // A new camera centres the origin on the screen and keeps world y growing downward.
                Assert.Equal(new Vector2(410, 310), Vector2.Transform(new Vector2(10, 10), camera.DrawTransform));
                // With the default camera, x 400 / 400 = 1 and y 300 / 300 gives -1 after the flip
                // into clip space.
                Assert.Equal(new Vector2(1, -1), Vector2.Transform(new Vector2(400, 300), camera.Projection));
                camera.Position = new Vector2(100, 50);
                camera.Scale = 2;
                // The camera position always maps to the screen centre; at scale 2 an offset of
                // (10, 10) becomes (20, 20), giving (420, 320).
                Assert.Equal(new Vector2(400, 300), Vector2.Transform(new Vector2(100, 50), camera.DrawTransform));
                Assert.Equal(new Vector2(420, 320), Vector2.Transform(new Vector2(110, 60), camera.DrawTransform));
                // The visible world spans size / scale around the position; world y grows downward.
                Assert.Equal(new Vector2(1, -1), Vector2.Transform(new Vector2(300, 200), camera.Projection));

                camera.FlipY = true;
                // FlipY negates the scaled y offset: 300 - 20 = 280, and the projection's y turns
                // to +1.
                Assert.Equal(new Vector2(420, 280), Vector2.Transform(new Vector2(110, 60), camera.DrawTransform));
                Assert.Equal(new Vector2(1, 1), Vector2.Transform(new Vector2(300, 200), camera.Projection));
                // View stays identity, so all of the camera's transform lives in Projection and
                // DrawTransform.
                Assert.Equal(Matrix.Identity, camera.View);
            }
        }

        [Fact]
        public void TheTouchManagerRaisesDownMoveAndUpAndKeepsTouchesById()
        {
            Script.WithGame(game =>
            {
                TouchManager touch = new TouchManager(game);
                // Creating a TouchManager adds its touch panel to the game's components.
                Assert.Contains(touch.TouchPanel, game.Components);
                List<string> log = new List<string>();
                // RegisterObject takes the down, move and up handlers in that order.
                touch.RegisterObject(
                    (s, e) => log.Add("down " + e.ID + " " + e.position),
                    (s, e) => log.Add("move " + e.delta + " " + e.elapsedTime),
                    (s, e) => log.Add("up " + touch.Touches.ContainsKey(e.ID)));

                touch.OnTouchDown(touch.TouchPanel, new XNATouchPanel.WMTouchEventArgs { Id = 7, LocationX = 10, LocationY = 20 });
                // This half-second update is what the following move reports as its elapsed time.
                touch.Update(Elapsed(0.5));
                touch.OnTouchMove(touch.TouchPanel, new XNATouchPanel.WMTouchEventArgs { Id = 7, LocationX = 15, LocationY = 30 });
                touch.OnTouchUp(touch.TouchPanel, new XNATouchPanel.WMTouchEventArgs { Id = 7, LocationX = 15, LocationY = 30 });
                // The move's delta is (15, 30) - (10, 20) = (5, 10); the up handler still finds
                // the touch, and it is removed only after the handlers have run.
                Assert.Equal(new[] { "down 7 " + new Vector2(10, 20), "move " + new Vector2(5, 10) + " 0.5", "up True" }, log);
                Assert.Empty(touch.Touches);

                // With a camera, screen positions become world positions.
                touch.Camera = new Camera2D(game, 800, 480, false);
                ((ICamera2D)touch.Camera).Position = Vector2.Zero;
                log.Clear();
                touch.OnTouchDown(touch.TouchPanel, new XNATouchPanel.WMTouchEventArgs { Id = 1, LocationX = 600, LocationY = 120 });
                // At the default scale, 600 - 400 = 200 and 120 - 240 = -120.
                Assert.Equal(200, touch.Touches[1].position.X, 2);
                Assert.Equal(-120, touch.Touches[1].position.Y, 2);
            });
        }

        [Fact]
        public void TheFpsCounterRefreshesEveryTwoSecondsAtTheTopLeft()
        {
            FPS fps = null;
            TimeSpan refreshed = TimeSpan.Zero;
            Script script = Script.Play(s => s
                .Do(() => fps = s.Game.Components.OfType<FPS>().Single())
                .Do(() => Assert.Equal("FPS: 0.0", Script.Field<StringBuilder>(fps, "FPSstring").ToString()))
                .Until(() => Script.Field<StringBuilder>(fps, "FPSstring").ToString() != "FPS: 0.0")
                .Do(() =>
                {
                    // The first change of the text comes between two and three seconds of game
                    // time.
                    Assert.InRange(s.Time.TotalSeconds, 2, 3);
                    // Substring(4) drops "FPS:", and float.Parse accepts the leading space that
                    // remains.
                    Assert.True(float.Parse(Script.Field<StringBuilder>(fps, "FPSstring").ToString().Substring(4)) > 0);
                })
                .Capture(frame => Assert.Contains(Script.Pixels(frame, 10, 10, 60, 14), c => c.R > 150)));
            // Done confirms that the script ran through all of its steps.
            Assert.True(script.Done);
        }
    }
}
