/*
 * Drives the real NucleusGame as a user would, through Script.Play: each test chains steps that
 * Script advances frame by frame, clicking and pressing keys with xdotool, waiting on the state
 * manager's state string and reading private fields by reflection. Points are in the 800 by 480
 * window, where Start and the pause button both sit at (82, 82). Boards loaded with
 * OrbManager.LoadState set up matches or a full board without waiting for spawns. Play rethrows a
 * step's failure, so Done or ClosedByGame then shows how the run ended.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLib;
using Xunit;
using static Nucleus.Tests.Boards;

namespace Nucleus.Tests
{
    /// <summary>
    /// What the game does, through the real NucleusGame as a user drives it.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Any channel above 100 counts, so (16, 16, 255) is lit and (90, 90, 90) is not.
        /// </summary>
        static bool Lit(Color c) { return c.R > 100 || c.G > 100 || c.B > 100; }

        // The red burst of the orb cleared in ring 2 space 0 spreads out of the nucleus, below it,
        // fading to black; the background there has no red.
        static void BurstBelowRingTwo(Color[] frame)
        {
            // Searches the 160 by 80 area from (320, 375); red above 40 with green under half of
            // it passes, so a faded (60, 20, 10) still counts.
            Assert.Contains(Script.Pixels(frame, 320, 375, 160, 80), c => c.R > 40 && c.G < c.R / 2);
        }

        [Fact]
        public void StartsOnTheTitleScreenWithButtonsTitleAndSlidingOrbs()
        {
            // Kept from the first capture so that the second, 0.3 s later, can see the orbs' row
            // change.
            Color[] first = null;
            Script script = Script.Play(s => s
                .Until(() => s.State == "TitleScreen")
                .Capture(frame => first = frame)
                .Wait(0.3)
                .Capture(frame =>
                {
                    // Start, Settings and Help down the left.
                    Assert.All(new[] { 82, 196, 310 }, y => Assert.Equal(Color.White, frame[y * 800 + 82]));
                    // The title "Nucleus" at the right of them.
                    Assert.Contains(Script.Pixels(frame, 250, 190, 500, 120), Lit);
                    // The orbs slide along the line at y 410.
                    Color[] before = first.Skip(410 * 800).Take(800).ToArray();
                    // Row 410 is the 800 entries from index 328000, in both frames.
                    Color[] after = frame.Skip(410 * 800).Take(800).ToArray();
                    Assert.Contains(after, Lit);
                    Assert.NotEqual(before, after);
                }));
            // Done is set only when the script ran every step and closed the game itself, so false
            // means the game exited first.
            Assert.True(script.Done);
        }

        /// <summary>
        /// One Escape in play must go back only as far as the title; the second, there, must close
        /// the game.
        /// </summary>
        [Fact]
        public void StartGoesIntoPlayAndEscGoesBackOncePerPressThenCloses()
        {
            Script script = Script.Play(s => s
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Key("Escape")
                .Wait(0.3)
                .Do(() => Assert.Equal("TitleScreen", s.State))
                .ClosesOn("Escape"));
            // ClosesOn's last step never finishes, so with ClosedByGame set only the game's own
            // exit after that Escape can have ended the run without a timeout.
            Assert.True(script.ClosedByGame);
        }

        [Fact]
        public void OrbsSpawnEveryTwoSecondsFlyInTakeAnOuterSpaceAndFallInward()
        {
            Color[] colours = { new Color(255, 16, 16), new Color(16, 255, 16), new Color(16, 16, 255), new Color(255, 16, 255),
                new Color(16, 255, 255), new Color(255, 255, 16), Color.White };
            // Stays -1 until a free orb exists; the Until condition stores the found slot here on
            // every frame it runs.
            int first = -1;
            TimeSpan firstSpawn = TimeSpan.Zero;
            Script script = Script.Play(s => s
                .Click(82, 82)
                .Until(() => (first = Enumerable.Range(0, 50).FirstOrDefault(i => s.Orbs.GetOrbAt(i).state == nucOrbState.Free, -1)) != -1)
                .Do(() =>
                {
                    // Script.Time is the game time of the running frame, so the next orb must come
                    // 1.9 to 2.2 s of game time later.
                    firstSpawn = s.Time;
                    nucOrb orb = s.Orbs.GetOrbAt(first);
                    // The new orb starts 400 to 420 from zero along X, on either side, since the
                    // sign is dropped.
                    Assert.InRange(Math.Abs(orb.position.X), 400, 420);
                    Assert.Contains(orb.color, colours);
                })
                .Until(() => Enumerable.Range(0, 50).Count(i => s.Orbs.GetOrbAt(i).state != nucOrbState.Dead) == 2)
                .Do(() => Assert.InRange((s.Time - firstSpawn).TotalSeconds, 1.9, 2.2))
                .Until(() => s.Orbs.GetOrbAt(first).state == nucOrbState.Moving)
                .Do(() =>
                {
                    // Once moving it is within 120 of zero and its moveTo X is 2 to 3, yet once
                    // stable its anchor X must be 0.
                    Assert.True(s.Orbs.GetOrbAt(first).position.Length() <= 120);
                    Assert.InRange(s.Orbs.GetOrbAt(first).moveTo.X, 2, 3);
                })
                .Until(() => s.Orbs.GetOrbAt(first).state == nucOrbState.Stable)
                .Do(() =>
                {
                    // On an empty board the first orb falls all the way to ring 0.
                    Assert.Equal(0, s.Orbs.GetOrbAt(first).anchor.X);
                    // The rings must hold this orb's slot for its anchor, so orb and board agree
                    // on the space.
                    Assert.Equal(first, s.Rings.GetSpaceOrb(s.Orbs.GetOrbAt(first).anchor));
                })
                .Capture(frame =>
                {
                    // The blue background glow, away from the nucleus.
                    Assert.Contains(frame.Take(800 * 100), c => c.B > c.R && c.B > c.G);
                }));
            Assert.True(script.Done);
        }

        [Fact]
        public void MovingTheMouseSidewaysTurnsTheRingsAndTheirSpaces()
        {
            // Point X is the ring and Y the space, as in Boards.Board; ring 2 space 0 is sampled
            // before the pointer moves 100 to the right.
            float rot = 0;
            Vector2 space = Vector2.Zero;
            Script script = Script.Play(s => s
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Wait(0.2)
                .Do(() => { rot = s.Rings.Rot; space = s.Rings.GetSpaceLocation(new Point(2, 0)); })
                .Do(() => Script.Xdo("mousemove_relative", "--", 100, 0))
                .Wait(0.3)
                .Do(() =>
                {
                    // That move must raise Rot by 1, to two decimal places.
                    Assert.Equal(rot + 1f, s.Rings.Rot, 2);
                    // Turns the old location about the centre (400, 240) by the change in Rot; an
                    // offset (0, 105) turned by 1 becomes about (-88.4, 56.7).
                    Vector2 turned = Vector2.Transform(space - new Vector2(400, 240), Matrix.CreateRotationZ(s.Rings.Rot - rot)) + new Vector2(400, 240);
                    Assert.Equal(turned.X, s.Rings.GetSpaceLocation(new Point(2, 0)).X, 1);
                    Assert.Equal(turned.Y, s.Rings.GetSpaceLocation(new Point(2, 0)).Y, 1);
                }));
            Assert.True(script.Done);
        }

        /// <summary>
        /// Ring 0 space 0 must first light the connection stored at index 2, read from the rings'
        /// private SpaceArray.
        /// </summary>
        [Fact]
        public void AMatchLightsItsConnectionsAndClearsWithChainScorePopupAndBurst()
        {
            // The three clears score 50 times their place in the chain, 50, 100 and 150, so the
            // text reads 50, 150 and 300; GetOrbAt(2) is the ring 2 orb, third in RedGroup's list.
            Script script = Script.Play(s => s
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Do(() => s.Orbs.LoadState(RedGroup()))
                .Until(() => Script.Field<NucRingSpace[][]>(s.Rings, "SpaceArray")[0][0].connections[2].State == OrbConnection.ConnState.Active)
                .Until(() => s.ScoreText == "Score: 50")
                .Do(() => Assert.Contains(Script.Field<ScoreEffect[]>(s.Orbs, "scoreEffects"), e => e.State == ScoreEffect.SEState.Active))
                .Until(() => s.ScoreText == "Score: 150")
                .Until(() => s.ScoreText == "Score: 300")
                .Do(() => Assert.Equal(nucOrbState.Dead, s.Orbs.GetOrbAt(2).state))
                .Wait(0.5)
                .Capture(BurstBelowRingTwo));
            Assert.True(script.Done);
        }

        /// <summary>
        /// One spot starts, pauses and resumes play; Escape on the pause screen resumes it too.
        /// </summary>
        [Fact]
        public void ThePauseButtonPausesAndTheStartButtonOrEscResumes()
        {
            IOscillator osc = null;
            Script script = Script.Play(s => s
                .Do(() => osc = (IOscillator)s.Game.Services.GetService(typeof(IOscillator)))
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Click(82, 82)
                .Until(() => s.State == "Paused")
                .Capture(frame =>
                {
                    // Pausing must set the oscillator's Paused flag, and the oscillator is fetched
                    // before play so the same instance is checked throughout.
                    Assert.True(osc.Paused);
                    Assert.NotNull(s.Game.PausedTexture);
                    // The pause icon, twice its size, in the middle; the start button at the top left.
                    Assert.Equal(Color.White, frame[300 * 800 + 400]);
                    Assert.Equal(Color.White, frame[82 * 800 + 82]);
                })
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Do(() => Assert.False(osc.Paused))
                .Click(82, 82)
                .Until(() => s.State == "Paused")
                .Key("Escape")
                .Wait(0.3)
                .Do(() => Assert.Equal("Gameplay", s.State)));
            Assert.True(script.Done);
        }

        [Fact]
        public void EscInPlayGoesToTheTitleAndStartResumesTheSameBoard()
        {
            // One green orb, slot 0, in ring 0 space 3 at score 250; the 0.2 s wait lets it run in
            // play before Escape.
            Script script = Script.Play(s => s
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Do(() => s.Orbs.LoadState(Board(250, (nucOrbState.Stable, Green, 0, 3))))
                .Wait(0.2)
                .Key("Escape")
                .Until(() => s.State == "TitleScreen")
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Do(() =>
                {
                    // Start must resume that board: score, space and orb state survive the trip
                    // through the title screen.
                    Assert.Equal(250, s.Orbs.Score);
                    Assert.Equal(0, s.Rings.GetSpaceOrb(new Point(0, 3)));
                    Assert.Equal(nucOrbState.Stable, s.Orbs.GetOrbAt(0).state);
                }));
            Assert.True(script.Done);
        }

        [Fact]
        public void AFullBoardIsGameOverAndAClickLeavesItForAnEmptyNextGame()
        {
            // Full leaves no space free, with ring 0 space 0 about to settle, which ends the game;
            // the 0.3 s wait checks that GAME OVER is not left at once.
            Script script = Script.Play(s => s
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                // A click in play, off the pause button, must not leave the GAME OVER screen later.
                .Click(600, 400)
                .Do(() => s.Orbs.LoadState(Full()))
                .Until(() => s.State == "GameOver")
                .Wait(0.3)
                .Do(() => Assert.Equal("GameOver", s.State))
                .Click(400, 240)
                .Until(() => s.State == "TitleScreen")
                .Wait(0.2)
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Do(() =>
                {
                    Assert.Equal(0, s.Orbs.Score);
                    // i covers all 32 spaces as ring i / 8 and space i % 8, so 13 is ring 1 space
                    // 5; -1 marks an empty space, as in Boards.Board.
                    Assert.All(Enumerable.Range(0, 32), i => Assert.Equal(-1, s.Rings.GetSpaceOrb(new Point(i / 8, i % 8))));
                }));
            Assert.True(script.Done);
        }

        [Fact]
        public void TheBoardIsSavedOnExitAndResumedOnThePauseScreen()
        {
            float rot = 0;
            // Without resume, Play deletes any earlier suspend.dat, so the second run sees only
            // what was saved when this script closed the game at 300 + 50 = 350.
            Script.Play(s => s
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Do(() => s.Orbs.LoadState(Board(300, (nucOrbState.Unstable, Red, 0, 0), (nucOrbState.Stable, Red, 1, 0), (nucOrbState.Stable, Red, 2, 0),
                    (nucOrbState.Stable, Blue, 0, 4), (nucOrbState.Stable, Green, 0, 2))))
                // Saved while the group clears: the first red orb is gone, the other two still clearing.
                .Until(() => s.ScoreText == "Score: 350")
                .Do(() => rot = s.Rings.Rot));

            // The blue and green orbs outside the group must keep their spaces, found through the
            // slot each space holds.
            Action<Script> inTheirSpaces = s =>
            {
                Assert.Equal(Blue, s.Orbs.GetOrbAt(s.Rings.GetSpaceOrb(new Point(0, 4))).color);
                Assert.Equal(Green, s.Orbs.GetOrbAt(s.Rings.GetSpaceOrb(new Point(0, 2))).color);
            };
            // resume: true keeps suspend.dat, and the restored game must open on the pause screen.
            Script script = Script.Play(s => s
                .Until(() => s.State == "Paused")
                .Do(() =>
                {
                    Assert.Equal("Score: 350", s.ScoreText);
                    // The restored rings are where they were saved, wherever the pointer is.
                    Assert.Equal(rot, s.Rings.Rot, 3);
                    Assert.NotNull(s.Game.PausedTexture);
                    // The second red orb, still clearing when saved, must be back in ring 1 space
                    // 0.
                    Assert.Equal(Red, s.Orbs.GetOrbAt(s.Rings.GetSpaceOrb(new Point(1, 0))).color);
                    inTheirSpaces(s);
                })
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                // The rest of the group clears; its chain starts again at 1.
                .Wait(1.2)
                .Do(() =>
                {
                    // The last two clears score 50 and 100: 350 + 150 = 500.
                    Assert.Equal("Score: 500", s.ScoreText);
                    inTheirSpaces(s);
                }), resume: true);
            Assert.True(script.Done);
        }

        /// <summary>
        /// Settings is at (82, 196) and Help at (82, 310), below Start; the last wait keeps the
        /// title running 0.3 s before the script closes the game.
        /// </summary>
        [Fact]
        public void SettingsAndHelpOpenTheirScreensAndEscReturnsToTheTitle()
        {
            Script script = Script.Play(s => s
                .Click(82, 196)
                .Until(() => s.State == "Settings")
                .Key("Escape")
                .Until(() => s.State == "TitleScreen")
                .Click(82, 310)
                .Until(() => s.State == "Help")
                .Key("Escape")
                .Until(() => s.State == "TitleScreen")
                .Wait(0.3));
            Assert.True(script.Done);
        }

        /// <summary>
        /// Escape also leaves GAME OVER; the next game must show score 0, and a fresh RedGroup must
        /// reach 300 and draw the burst BurstBelowRingTwo looks for.
        /// </summary>
        [Fact]
        public void TheNextGameAfterGameOverShowsScoreZeroAndItsClearsBurst()
        {
            Script script = Script.Play(s => s
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Do(() => s.Orbs.LoadState(Full()))
                .Until(() => s.State == "GameOver")
                .Key("Escape")
                .Until(() => s.State == "TitleScreen")
                .Click(82, 82)
                .Until(() => s.State == "Gameplay")
                .Do(() => Assert.Equal("Score: 0", s.ScoreText))
                .Do(() => s.Orbs.LoadState(RedGroup()))
                .Until(() => s.ScoreText == "Score: 300")
                .Wait(0.5)
                .Capture(BurstBelowRingTwo));
            Assert.True(script.Done);
        }
    }
}
