/*
 * Plays trial puzzles with GameDriver's virtual pad. It checks what reaches the Trial results file
 * and the puzzle select screen, and that a failed load leaves the saved results alone. It also
 * checks the grid's clue numbers and every entry of the pause menu. One game and one save folder
 * serve the whole run, so each test deletes or writes the Trial file it relies on first.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using static Picbox.Tests.GameDriver;

namespace Picbox.Tests
{
    public class PlayTests
    {
        [Fact]
        public void PlayATrialPuzzleToItsResultsWithOneMistake()
        {
            DeleteSaved(Container, "Trial");
            GameScreen game = OpenHeart();
            SolveHeart(game, true);
            // With one mistake, the stored best has 1 mistake and 2 stars, and its time is
            // asserted to be at least 30 s.
            ResultsData best = Read<ResultsDataCollection>(Container, "Trial").results[0];
            Assert.Equal(1, best.mistakes);
            Assert.Equal(2, best.stars);
            Assert.True(best.getTime() >= TimeSpan.FromSeconds(30));
            Press(Pad.B);
            PuzzleSelectScreen select = WaitForScreen<PuzzleSelectScreen>(60);
            Assert.Equal(2, Field<PuzzleTemp[]>(select, "puzzles")[0].best.stars);
        }

        [Fact]
        public void TheBestResultIsKeptOverAWorseOne()
        {
            DeleteSaved(Container, "Trial");
            GameScreen game = OpenHeart();
            SolveHeart(game, true);
            // From each results screen, X starts a new GameScreen. The second solve is flawless
            // and the third has a mistake, so only the second should be kept.
            foreach (bool mistake in new[] { false, true })
            {
                Press(Pad.X);
                GameScreen previous = game;
                WaitFor(() => Global.root.currentScreen != previous && !Global.fade.isWorking(), 60);
                game = (GameScreen)Current;
                WaitFor(() => GridState(game) == "Running");
                SolveHeart(game, mistake);
            }
            ResultsData best = Read<ResultsDataCollection>(Container, "Trial").results[0];
            Assert.Equal(0, best.mistakes);
            Assert.Equal(3, best.stars);
            // The flawless run is the only one expected under 30 s.
            Assert.True(best.getTime() < TimeSpan.FromSeconds(30));
            Press(Pad.B);
            Assert.Equal(3, Field<PuzzleTemp[]>(WaitForScreen<PuzzleSelectScreen>(60), "puzzles")[0].best.stars);
        }

        [Fact]
        public void APuzzleWithOnePictureBlockPulsesToItsResults()
        {
            DeleteSaved(Container, "Trial");
            PuzzleTemp puzzle = Field<PuzzleTemp[]>(OpenTrialSelect(), "puzzles")[0];
            // Changing the grid of the select screen's first PuzzleTemp before opening it gives a
            // 5 by 5 puzzle whose only picture block is [4,4].
            puzzle.grid = new bool[5, 5];
            puzzle.grid[4, 4] = true;
            Press(Pad.A);
            GameScreen game = WaitForScreen<GameScreen>(60);
            WaitFor(() => GridState(game) == "Running");
            // A snake path: A, then Right on even rows, Left on odd rows and Down at the end of
            // each row. Example: i=4 gives 4%5==4, so Down, and i=5 is row 1, so Left. After i=23
            // the cursor rests on the last cell without pressing A, so every block is removed
            // except the picture block.
            for (int i = 0; i < 24; i++)
            {
                Press(Pad.A);
                Press(i % 5 == 4 ? Pad.Down : i / 5 % 2 == 0 ? Pad.Right : Pad.Left);
            }
            WaitForResults(game);
            Assert.Equal(3, Read<ResultsDataCollection>(Container, "Trial").results[0].stars);
        }

        /// <summary>
        /// Passes every call to the wrapped device, except that loading the file named Trial throws
        /// IOException.
        /// </summary>
        class TrialFailsToLoad : EasyStorage.IAsyncSaveDevice
        {
            readonly EasyStorage.IAsyncSaveDevice device;
            public TrialFailsToLoad(EasyStorage.IAsyncSaveDevice deviceIn) { device = deviceIn; }
            public bool IsReady { get { return device.IsReady; } }
            public bool IsBusy { get { return device.IsBusy; } }
            public event EasyStorage.SaveCompletedEventHandler SaveCompleted { add { device.SaveCompleted += value; } remove { device.SaveCompleted -= value; } }
            public bool FileExists(string container, string file) { return device.FileExists(container, file); }
            public void SaveAsync(string container, string file, Action<Stream> save) { device.SaveAsync(container, file, save); }
            public void Load(string container, string file, Action<Stream> load)
            {
                if (file == "Trial")
                    throw new IOException("the storage device is not ready");
                device.Load(container, file, load);
            }
        }

        [Fact]
        public void ResultsThatFailToLoadAreNotSavedOver()
        {
            // Six results on disk, with puzzle 0 saved at 40 s, 1 mistake and 2 stars.
            ResultsDataCollection saved = new ResultsDataCollection("Trial", 6);
            saved.results[0] = new ResultsData(TimeSpan.FromSeconds(40), 1, 2);
            Write(Container, "Trial", saved);
            Start();
            EasyStorage.IAsyncSaveDevice device = Global.SaveDevice;
            OnGame(() => Global.SaveDevice = new TrialFailsToLoad(device));
            try
            {
                OpenTrialSelect();
                WaitFor(() => !Global.SaveDevice.IsBusy);
            }
            finally
            {
                OnGame(() => Global.SaveDevice = device);
            }
            // The file still holds 2 stars, so the failed load must not have led to an empty
            // collection being saved over it.
            Assert.Equal(2, Read<ResultsDataCollection>(Container, "Trial").results[0].stars);
        }

        [Fact]
        public void RowAndColumnNumbersCountTheRunsOfPictureBlocks()
        {
            // The smile: .o.o. / .o.o. / ..... / o...o / .ooo.
            object grid = Field<object>(OpenPuzzle("Trial", 1), "grid");
            // A row's runs are joined with a dot and an empty row reads 0. For example, o...o
            // gives 1.1 and .ooo. gives 3.
            Assert.Equal(new[] { "1.1", "1.1", "0", "1.1", "3" }, Field<string[]>(grid, "rowNumbers"));
            // Each column holds a list of runs, joined here by spaces. Column 1 has rows 0 and 1,
            // then row 4, so it reads 2 1.
            Assert.Equal(new[] { "1", "2 1", "1", "2 1", "1" }, Field<List<string>[]>(grid, "columnNumbers").Select(c => string.Join(" ", c)));
        }

        [Fact]
        public void ThePauseMenuContinuesRestartsAndLeaves()
        {
            GameScreen game = OpenPuzzle("Trial", 0);
            object pauseMenu = Field<object>(game, "pauseMenu");
            Press(Pad.Start);
            Assert.True(Field<bool>(game, "pause"));
            Assert.Equal(new[] { "Continue", "Restart Puzzle", "Puzzle Select", "Exit", "Unlock Full Game" }, Field<List<string>>(pauseMenu, "menu"));

            // Up from Continue wraps to Unlock Full Game. Without Live, choosing it prints the
            // message and the game stays a trial.
            Press(Pad.Up);
            string printed = Printed(() => Press(Pad.A));
            Assert.Contains("Live Profile Required", printed);
            Assert.True(Guide.IsTrialMode);

            // Down wraps back to Continue, which closes the menu and keeps the same screen.
            Press(Pad.Down);
            Press(Pad.A);
            Assert.False(Field<bool>(game, "pause"));
            Assert.Same(game, Current);

            Press(Pad.Start);
            // One step Down is Restart Puzzle, which must bring up a new GameScreen.
            Press(Pad.Down);
            Press(Pad.A);
            GameScreen restarted = WaitForScreen<GameScreen>(60);
            Assert.NotSame(game, restarted);
            WaitFor(() => GridState(restarted) == "Running");

            Press(Pad.Start);
            // Two steps reach Puzzle Select. Three steps below reach Exit, which leads to the
            // title screen.
            Press(Pad.Down, 2);
            Press(Pad.A);
            Assert.Equal("Trial", Field<string>(WaitForScreen<PuzzleSelectScreen>(60), "title"));

            game = OpenPuzzle("Trial", 0);
            Press(Pad.Start);
            Press(Pad.Down, 3);
            Press(Pad.A);
            WaitForScreen<TitleScreen>(60);
        }
    }
}
