/*
 * Drives the running game through GameDriver to check awardments. It covers unlocking them in play
 * and saving them, the count thresholds, and bringing an older save into the current container.
 * All tests share one game, so each one resets Global.awardments and removes the saved files it
 * depends on before acting.
 */
using System;
using System.IO;
using Xunit;
using static Picbox.Tests.GameDriver;

namespace Picbox.Tests
{
    public class AwardmentTests
    {
        /// <summary>
        /// Maps a month from 1 to 12 to that month's seasonal awardment, in calendar order from
        /// index 0. Any other month throws IndexOutOfRangeException.
        /// </summary>
        static Awardment Seasonal(Awardments a, int month)
        {
            return new[] { a.newYears, a.Valenines, a.stPatricks, a.aprilFools, a.mothersDay, a.fathersDay, a.independenceDay,
                a.summer, a.laborDay, a.halloween, a.thanksgiving, a.christmas }[month - 1];
        }

        [Fact]
        public void AwardmentsUnlockInPlayAreSavedAndReloaded()
        {
            Start();
            // A fresh set with no owner keeps earlier tests in the run from leaking unlocked
            // awards into this one.
            OnGame(() => Global.awardments = new Awardments(""));
            DeleteSaved(Container, "Trial");
            DeleteSaved(Container, "Awards");
            GameScreen game = OpenHeart();
            SolveHeart(game, false);
            // A flawless solve of the heart must unlock firstThreeStars together with the seasonal
            // awardment of the current month.
            Assert.True(OnGame(() => Global.awardments.firstThreeStars.unlocked && Seasonal(Global.awardments, DateTime.Now.Month).unlocked));
            Assert.True(OnGame(() => Global.awardments.isDisplaying()));
            Press(Pad.B);
            WaitForScreen<PuzzleSelectScreen>(60);

            // Clearing the in-memory set before returning to the title means the values asserted
            // below can only have come back from storage.
            OnGame(() => Global.awardments = new Awardments(""));
            TitleScreen title = MainMenu();
            Awardments loaded = OnGame(() => Global.awardments);
            Assert.Equal(Environment.UserName, loaded.owner);
            Assert.True(loaded.firstThreeStars.unlocked);
            Assert.Equal(DateTime.Today, loaded.firstThreeStars.dateUnlocked.Date);
            Assert.True(Seasonal(loaded, DateTime.Now.Month).unlocked);
            Assert.False(loaded.tenThousandBlocksRemoved.unlocked);

            Choose(title, "Awardments");
            AwardmentsScreen screen = WaitForScreen<AwardmentsScreen>(60);
            // Five presses Right and one Down put the cursor on column 5, row 1 of the awards
            // grid, where firstThreeStars is expected.
            Press(Pad.Right, 5);
            Press(Pad.Down);
            Assert.Same(loaded.firstThreeStars, Field<Awardment[,]>(screen, "awards")[5, 1]);
            // The stub's gamer is never signed in to Live, so choosing the award prints this
            // message rather than doing anything more.
            Assert.Contains("Live Profile Required", Printed(() => Press(Pad.A)));
            Press(Pad.B);
            WaitForScreen<TitleScreen>(60);
        }

        [Fact]
        public void CountsUnlockTheirAwardmentsAtTheirThresholds()
        {
            Start();
            Awardments a = OnGame(() => Global.awardments = new Awardments(Global.controller.getGamertag()));
            try
            {
                // Each count is one below its first threshold (25 puzzles, 75 stars, 2,500
                // blocks), so nothing may unlock yet.
                OnGame(() => { a.puzzlesComplete = 24; a.starsEarned = 74; a.blocksRemoved = 2499; });
                // Two frames give the game's update time to check the new counts.
                Frames(2);
                Assert.False(a.twentyFivePuzzleComplete.unlocked || a.seventyFiveStarsEarned.unlocked || a.twothousandFivehundredBlocksRemoved.unlocked);
                OnGame(() => { a.puzzlesComplete = 25; a.starsEarned = 75; a.blocksRemoved = 2500; });
                Frames(2);
                Assert.True(a.twentyFivePuzzleComplete.unlocked && a.seventyFiveStarsEarned.unlocked && a.twothousandFivehundredBlocksRemoved.unlocked);
                Assert.False(a.fiftyPuzzleComplete.unlocked || a.oneHundredfiftyStarsEarned.unlocked || a.fiveThousandBlocksRemoved.unlocked);
                // Jumping past several thresholds at once must still unlock the highest award of
                // each kind.
                OnGame(() => { a.puzzlesComplete = 100; a.starsEarned = 300; a.blocksRemoved = 10001; });
                Frames(2);
                Assert.True(a.onehundredPuzzlesComplete.unlocked && a.threeHundredStarsEarned.unlocked && a.tenThousandBlocksRemoved.unlocked);
                // The test expects blocksRemoved to read 0 once the 10,000-block award has
                // unlocked.
                Assert.Equal(0, a.blocksRemoved);
            }
            finally
            {
                // Restores a clean set even on failure, so the counts set here cannot unlock
                // anything in later tests.
                OnGame(() => Global.awardments = new Awardments(Global.controller.getGamertag()));
            }
        }

        [Fact]
        public void AnOlderSaveIsConverted()
        {
            Start();
            // The older container name lacks the trailing 2 that Container adds.
            string older = "Picbox_Trial_" + Environment.UserName;
            Awardments oldAwards = new Awardments(Environment.UserName);
            oldAwards.tenSeconds.unlocked = true;
            Write(older, "Awards", oldAwards);
            // The arguments are time, mistakes and stars, as the asserts on converted show: 42 s,
            // 2 and 1. Only puzzle 1 is written.
            Write(older, Global.createResultsString("Trial", "1"), new ResultsData(TimeSpan.FromSeconds(42), 2, 1));
            DeleteSaved(Container, "Trial");
            DeleteSaved(Container, "Awards");
            OnGame(() => Global.awardments = new Awardments(""));
            try
            {
                Choose(MainMenu(), "Play PicBox");
                WaitForScreen<TrialSplash>();
                Assert.True(OnGame(() => Global.awardments.tenSeconds.unlocked));
                Press(Pad.A);
                PuzzleSelectScreen select = WaitForScreen<PuzzleSelectScreen>(60);
                // Puzzle 0 had no older result, so after conversion it still has no best.
                Assert.Null(Field<PuzzleTemp[]>(select, "puzzles")[0].best);
                Assert.Equal(TimeSpan.FromSeconds(42), Field<PuzzleTemp[]>(select, "puzzles")[1].best.getTime());
                WaitFor(() => !Global.SaveDevice.IsBusy);
                ResultsData converted = Read<ResultsDataCollection>(Container, "Trial").results[1];
                Assert.Equal(2, converted.mistakes);
                Assert.Equal(1, converted.stars);
            }
            finally
            {
                // Removes the older container so later tests do not convert it again.
                Directory.Delete(Path.Combine(SaveFolder, older), true);
            }
        }
    }
}
