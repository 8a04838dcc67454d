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

        // Opens the trial's first puzzle, the heart, from the main menu as a player does.
        public static GameScreen OpenHeart()
        {
            Choose(MainMenu(), "Play PicBox");
            WaitForScreen<TrialSplash>();
            Press(Pad.A);
            WaitForScreen<PuzzleSelectScreen>();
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
            foreach (Pad p in new[] { Pad.Right, Pad.A, Pad.Right, Pad.Right, Pad.A, Pad.Down, Pad.Down, Pad.Down, Pad.A,
                Pad.Down, Pad.A, Pad.Left, Pad.A, Pad.Left, Pad.Left, Pad.A, Pad.Left, Pad.A, Pad.Up, Pad.A })
                Press(p);
            WaitFor(() => GridState(game) == "ShowResults");
            WaitFor(() => Field<bool>(Field<object>(game, "grid"), "saved") && !Global.SaveDevice.IsBusy);
        }

        [Fact]
        public void PlayATrialPuzzleToItsResultsWithOneMistake()
        {
            DeleteSaved(Container, "Trial");
            GameScreen game = OpenHeart();
            SolveHeart(game, true);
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
            ResultsDataCollection seeded = new ResultsDataCollection("Trial", 6);
            seeded.results[0] = new ResultsData(TimeSpan.FromSeconds(5), 0, 3);
            Write(Container, "Trial", seeded);
            SolveHeart(OpenHeart(), true);
            ResultsData best = Read<ResultsDataCollection>(Container, "Trial").results[0];
            Assert.Equal(0, best.mistakes);
            Assert.Equal(3, best.stars);
            Assert.Equal(TimeSpan.FromSeconds(5), best.getTime());
        }

        [Fact]
        public void RowAndColumnNumbersCountTheRunsOfPictureBlocks()
        {
            // The smile: .o.o. / .o.o. / ..... / o...o / .ooo.
            object grid = Field<object>(OpenPuzzle("Trial", 1), "grid");
            Assert.Equal(new[] { "1.1", "1.1", "0", "1.1", "3" }, Field<string[]>(grid, "rowNumbers"));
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

            Press(Pad.Up);
            string printed = Printed(() => Press(Pad.A));
            Assert.Contains("Live Profile Required", printed);
            Assert.True(Guide.IsTrialMode);

            Press(Pad.Down);
            Press(Pad.A);
            Assert.False(Field<bool>(game, "pause"));
            Assert.Same(game, Current);

            Press(Pad.Start);
            Press(Pad.Down);
            Press(Pad.A);
            GameScreen restarted = WaitForScreen<GameScreen>(60);
            Assert.NotSame(game, restarted);
            WaitFor(() => GridState(restarted) == "Running");

            Press(Pad.Start);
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
