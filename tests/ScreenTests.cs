/*
 * Drives the running game through its menus with simulated pad presses, then checks screens and
 * private fields read by name. Each test starts from the main menu, goes to a screen, checks its
 * state and returns with B or Back. Tests that need the full game turn simulated trial mode off
 * and restore it in a finally block, so later tests still see a trial. The editor test types text
 * through redirected standard input and checks the file written to the save folder.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using static Picbox.Tests.GameDriver;

namespace Picbox.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Follows the screen's buttons field to the named button and returns that button's label.
        /// </summary>
        static string ButtonLabel(object screen, string button)
        {
            return Field<string>(Field<object>(Field<object>(screen, "buttons"), button), "label");
        }

        [Fact]
        public void HowToPlayPlaysTheVideoThenUnlocksStudent()
        {
            Start();
            // Swaps in a new Awardments for the current gamertag, so the watchVid unlock awaited
            // below comes from this run.
            OnGame(() => Global.awardments = new Awardments(Global.controller.getGamertag()));
            Choose(MainMenu(), "How to Play");
            HowToPlay screen = WaitForScreen<HowToPlay>(60);
            WaitFor(() => Global.awardments.watchVid.unlocked, 15);
            // The A button reads "Replay" once the video has finished.
            WaitFor(() => ButtonLabel(screen, "A") == "Replay");
            Press(Pad.A);
            // Pressing Replay clears the A label while the video plays again.
            Assert.Equal("", ButtonLabel(screen, "A"));
            Press(Pad.B);
            WaitForScreen<TitleScreen>(60);
        }

        [Fact]
        public void CreditsMoreGamesAndTheTrialSplashGoBack()
        {
            foreach (string entry in new[] { "Credits", "More Games", "Play PicBox" })
            {
                Choose(MainMenu(), entry);
                StaticScreen screen = WaitForScreen<StaticScreen>(60);
                // Maps each entry to the image the static screen should show; in trial mode "Play
                // PicBox" leads to the trial splash, not the puzzle sets.
                Assert.Equal(entry == "Credits" ? "credits" : entry == "More Games" ? "moreGames" : "trialScreen", Field<string>(screen, "imageName"));
                Press(Pad.B);
                WaitForScreen<TitleScreen>(60);
            }
        }

        [Fact]
        public void UnlockGameNeedsALiveProfileAndTheGameStaysATrial()
        {
            TitleScreen title = MainMenu();
            Assert.Contains("Live Profile Required", Printed(() => Choose(title, "Unlock Game")));
            // A failed unlock leaves the game in trial mode and on the same title screen.
            Assert.True(Guide.IsTrialMode);
            Assert.Same(title, Current);
        }

        [Fact]
        public void TheFullGameOpensEachSetsPuzzleSelect()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                foreach (string set in new[] { "Beginner", "Easy", "Medium", "Hard" })
                {
                    TitleScreen title = MainMenu();
                    // In the full game the sixth entry is "Exit"; in trial mode that slot holds
                    // "Unlock Game".
                    Assert.Equal("Exit", Field<string[]>(title, "menu")[5]);
                    Choose(title, "Play PicBox");
                    // "Play PicBox" swaps the title screen's menu in place for the set list,
                    // without changing screens.
                    Assert.Equal(new[] { "Beginner Puzzles", "Easy Puzzles", "Medium Puzzles", "Hard Puzzles", "Custom Puzzles", "Back" }, Field<string[]>(title, "menu"));
                    Choose(title, set + " Puzzles");
                    Assert.Equal(set, Field<string>(WaitForScreen<PuzzleSelectScreen>(60), "title"));
                }
                TitleScreen menu = MainMenu();
                Choose(menu, "Play PicBox");
                Choose(menu, "Back");
                // "Back" restores the main menu on the same screen.
                Assert.Equal("Play PicBox", Field<string[]>(menu, "menu")[0]);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void TheEditorSavesADesignedPuzzleUnderItsTitle()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                TitleScreen title = MainMenu();
                Choose(title, "Play PicBox");
                Choose(title, "Custom Puzzles");
                EditScreen editor = WaitForScreen<EditScreen>(60);
                // The exact press sequence below decides which cells are filled; the count of five
                // filled cells checked later depends on it.
                Press(Pad.X);
                Press(Pad.Right);
                Hold(Pad.X);
                Press(Pad.Down, 2);
                Release(Pad.X);
                Press(Pad.Right);
                Press(Pad.X);
                Press(Pad.A);
                Press(Pad.Left, 2);
                Press(Pad.X);

                string container = Path.Combine(SaveFolder, "Picbox_Save_" + System.Environment.UserName);
                Console("Smiley\n", () => Press(Pad.Start));
                WaitFor(() => File.Exists(Path.Combine(container, "Smiley")) && !Global.SaveDevice.IsBusy);
                // PuzzleTemp takes a path relative to the program's base directory, so the
                // absolute save path is converted first.
                PuzzleTemp saved = new PuzzleTemp(Path.GetRelativePath(System.AppContext.BaseDirectory, Path.Combine(container, "Smiley")), 0, "", "", null);
                Assert.Equal("Smiley", saved.gridName);
                Assert.Equal(5, saved.gridSize);
                // The saved grid must match the editor's grid cell for cell.
                Assert.Equal(Field<bool[,]>(editor, "grid"), saved.grid);
                Assert.Equal(5, saved.grid.Cast<bool>().Count(b => b));

                // Submitting an empty title must not write a second file.
                Console("\n", () => Press(Pad.Start));
                Assert.Single(Directory.GetFiles(container));
                Press(Pad.Back);
                WaitForScreen<TitleScreen>(60);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        /// <summary>
        /// Puts the typed text on standard input before running the action, then waits for the
        /// Guide to close so the input has been used.
        /// </summary>
        static void Console(string typed, System.Action action)
        {
            System.Console.SetIn(new StringReader(typed));
            action();
            WaitFor(() => !Guide.IsVisible);
        }
    }

    public class ExitTests
    {
        [Fact]
        public void ExitInTheFullGameEndsTheProgram()
        {
            Guide.SimulateTrialMode = false;
            TitleScreen title = MainMenu();
            Assert.Equal("Exit", Field<string[]>(title, "menu")[5]);
            // From the first entry, Up wraps around to Exit at index 5.
            Press(Pad.Up);
            Hold(Pad.A, 0);
            // Polls every 50 ms for up to 30 seconds, because exiting happens after the press.
            System.DateTime end = System.DateTime.Now.AddSeconds(30);
            while (!Exited && System.DateTime.Now < end)
                System.Threading.Thread.Sleep(50);
            Assert.True(Exited);
        }
    }
}
