/*
 * These tests check the game's orb rules by driving its real OrbManager and GameplayState inside a
 * running game. InPlay switches to the Gameplay state, loads a board written by the Boards helpers
 * into the OrbManager, and passes the test the same OrbManager, NucRings and state manager the
 * game is using. Step then advances the rules by one 0.3 s update at a time. Board entries are
 * listed as state, color, ring and space, and GetOrbAt(i) returns the i-th listed orb.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using GameLib.GameState;
using Xunit;
using static Nucleus.Tests.Boards;

namespace Nucleus.Tests
{
    /// <summary>
    /// The rules play rests on, through the game's OrbManager and GameplayState in a started game.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The state change comes before LoadState, so the board the test gives is the last one
        /// loaded before the test body runs.
        /// </summary>
        static void InPlay(StreamReader board, Action<OrbManager, NucRings, IGSManager> test)
        {
            Script.WithGame(game =>
            {
                IGSManager gsm = (IGSManager)game.Services.GetService(typeof(IGSManager));
                gsm.ChangeState("Gameplay");
                GameplayState gameplay = (GameplayState)gsm.GetState("Gameplay");
                OrbManager orbs = Script.Field<OrbManager>(gameplay, "OManager");
                orbs.LoadState(board);
                test(orbs, Script.Field<NucRings>(gameplay, "nucRings"), gsm);
            });
        }

        static void Step(OrbManager orbs)
        {
            // Every step advances by 0.3 s, so the step counts in the tests below stand for fixed
            // spans of game time.
            orbs.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(0.3)));
        }

        static nucOrb Orb(Color color, nucOrbState state = nucOrbState.Stable)
        {
            // Only color and state are set; all other fields keep their defaults.
            return new nucOrb { color = color, state = state };
        }

        [Fact]
        public void OrbsMatchOnASharedFullChannelWhenBothAreSettled()
        {
            // Matching also depends on state: Destroying counts as settled, while Moving or Free
            // never match, even with the same color.
            Assert.True(OrbManager.CompareOrbs(Orb(Red), Orb(Magenta)));
            Assert.False(OrbManager.CompareOrbs(Orb(Red), Orb(Green)));
            Assert.True(OrbManager.CompareOrbs(Orb(Color.White), Orb(Blue)));
            Assert.True(OrbManager.CompareOrbs(Orb(Green), Orb(Color.White)));
            Assert.True(OrbManager.CompareOrbs(Orb(Red, nucOrbState.Destroying), Orb(Red)));
            Assert.False(OrbManager.CompareOrbs(Orb(Red, nucOrbState.Moving), Orb(Red)));
            Assert.False(OrbManager.CompareOrbs(Orb(Red), Orb(Red, nucOrbState.Free)));
        }

        [Fact]
        public void TheFloodFillMarksOnlyTheMatchingGroupThatReachesRingZero()
        {
            // The red chain reaches ring 0 through orb 0, and Magenta at (0, 1) joins it. Green at
            // (0, 7) is adjacent but does not match, and the red at (0, 4) matches but is not
            // connected.
            InPlay(Board(0,
                (nucOrbState.Unstable, Red, 0, 0), (nucOrbState.Stable, Red, 1, 0), (nucOrbState.Stable, Red, 2, 0),
                (nucOrbState.Stable, Magenta, 0, 1), (nucOrbState.Stable, Green, 0, 7), (nucOrbState.Stable, Red, 0, 4),
                // A blue pair that matches across rings 1 and 2 but not into ring 0.
                (nucOrbState.Stable, Blue, 1, 5), (nucOrbState.Stable, Blue, 2, 5), (nucOrbState.Stable, Green, 0, 5), (nucOrbState.Stable, Green, 0, 6)),
                (orbs, rings, gsm) =>
                {
                    Step(orbs);
                    // One step marks the four connected matching orbs, indices 0 to 3, as
                    // Destroying.
                    Assert.All(new[] { 0, 1, 2, 3 }, i => Assert.Equal(nucOrbState.Destroying, orbs.GetOrbAt(i).state));
                    Assert.All(new[] { 4, 5, 6, 7, 8, 9 }, i => Assert.Equal(nucOrbState.Stable, orbs.GetOrbAt(i).state));
                });
        }

        [Fact]
        public void AClearedGroupScoresItsChainAndOrbsFallIntoTheFreedSpaces()
        {
            InPlay(Board(0,
                (nucOrbState.Unstable, Red, 0, 0), (nucOrbState.Stable, Red, 1, 0), (nucOrbState.Stable, Red, 2, 0),
                (nucOrbState.Stable, Blue, 1, 3), (nucOrbState.Stable, Green, 2, 5)),
                (orbs, rings, gsm) =>
                {
                    List<int> scores = new List<int>();
                    // The loop stops after eight steps or once the score reaches 300, and it
                    // records each new score only once.
                    for (int i = 0; i < 8 && orbs.Score < 300; i++)
                    {
                        Step(orbs);
                        if (orbs.Score > 0 && !scores.Contains(orbs.Score))
                            scores.Add(orbs.Score);
                    }
                    // Clearing the group raises the score in three steps: 50, then 150, then 300.
                    Assert.Equal(new[] { 50, 150, 300 }, scores);
                    Assert.All(new[] { 0, 1, 2 }, i => Assert.Equal(nucOrbState.Dead, orbs.GetOrbAt(i).state));

                    // A ring 1 orb drops into the empty ring 0 space; a ring 2 orb refills ring 1.
                    Assert.Equal(nucOrbState.Moving, orbs.GetOrbAt(3).state);
                    Assert.Equal(new Point(0, 3), orbs.GetOrbAt(3).moveTo);
                    // GetSpaceOrb reserves the target space for the moving orb (index 3) and
                    // reports -1 for the space it left.
                    Assert.Equal(3, rings.GetSpaceOrb(new Point(0, 3)));
                    Assert.Equal(-1, rings.GetSpaceOrb(new Point(1, 3)));
                    Assert.Equal(new Point(1, 5), orbs.GetOrbAt(4).moveTo);
                    Assert.Equal(4, rings.GetSpaceOrb(new Point(1, 5)));

                    // The falling orb settles in the space kept for it.
                    for (int i = 0; i < 6; i++)
                        Step(orbs);
                    Assert.Equal(nucOrbState.Stable, orbs.GetOrbAt(3).state);
                    // Once it settles, the orb's anchor becomes the space it was moving to.
                    Assert.Equal(new Point(0, 3), orbs.GetOrbAt(3).anchor);
                });
        }

        [Fact]
        public void TheSuspendFileIsReadInTheOrderItIsWritten()
        {
            // The file holds the score, then the ring rotation, then 32 space entries (-1 for
            // empty), then the orb count, then the orbs' fields in turn.
            string[] anchors = Enumerable.Repeat("-1", 32).ToArray();
            // Entry 6 is ring 0, space 6, and entry 19 is 2 * 8 + 3, ring 2, space 3; the checks
            // at the end read these back.
            anchors[6] = "2";
            anchors[19] = "1";
            string text = string.Join("\n", new[] { "1234", "0.75" }.Concat(anchors).Concat(new[] { "3",
                "Free", "-123.5", "45.25", "0", "255", "16", "255", "-1", "-1", "-1", "-1", "False", "50",
                "Moving", "0", "0", "0.5", "16", "255", "16", "2", "3", "1", "3", "True", "0",
                "Stable", "0", "0", "0", "16", "16", "255", "0", "6", "0", "6", "False", "0" }));
            InPlay(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))), (orbs, rings, gsm) =>
            {
                GameplayState gameplay = (GameplayState)gsm.GetState("Gameplay");
                nucOrb[] before = Enumerable.Range(0, 3).Select(orbs.GetOrbAt).ToArray();
                Assert.Equal(new Vector2(-123.5f, 45.25f), before[0].position);
                Assert.Equal(new Point(1, 3), before[1].moveTo);

                MemoryStream saved = new MemoryStream();
                StreamWriter writer = new StreamWriter(saved);
                gameplay.SaveState(writer);
                // Flush pushes the writer's buffered text into the stream before ToArray copies
                // it.
                writer.Flush();
                // Initialize resets the game, so the values checked after LoadState can only have
                // come from the saved text.
                gameplay.Initialize();
                Assert.Equal(0, orbs.Score);

                gameplay.LoadState(new StreamReader(new MemoryStream(saved.ToArray())));
                Assert.Equal(1234, orbs.Score);
                Assert.Equal(0.75f, rings.Rot);
                // The three orbs must come back field for field equal to the ones first loaded.
                Assert.Equal(before, Enumerable.Range(0, 3).Select(orbs.GetOrbAt).ToArray());
                Assert.Equal(2, rings.GetSpaceOrb(new Point(0, 6)));
                Assert.Equal(1, rings.GetSpaceOrb(new Point(2, 3)));
            });
        }

        [Fact]
        public void TheGameIsOverOnlyWhenAllThirtyTwoSpacesAreSettled()
        {
            // A board with all 32 spaces filled by Moving orbs does not end the game.
            InPlay(Full(nucOrbState.Moving), (orbs, rings, gsm) =>
            {
                Step(orbs);
                Assert.Equal("Gameplay", gsm.State);

                // The same full board with settled orbs switches the state to GameOver after one
                // step.
                orbs.LoadState(Full());
                Step(orbs);
                Assert.Equal("GameOver", gsm.State);
            });
        }
    }
}
