/*
 * Starts the game and checks that it goes from the splash to the title, where a press of Start
 * opens the six-entry main menu. It then checks menu wrap-around and leaving and re-entering the
 * menu.
 */
using Xunit;
using static Picbox.Tests.GameDriver;

namespace Picbox.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashThenTitleThenStartOpensTheMainMenu()
        {
            Start();
            // Either screen is accepted because the splash may already be over when polling
            // starts.
            WaitFor(() => Global.root.currentScreen is SplashScreen || Global.root.currentScreen is TitleScreen);
            TitleScreen title = WaitForScreen<TitleScreen>(60);
            Assert.Null(Global.controller.gamer);
            TitleScreen menu = MainMenu();
            Assert.Same(title, menu);
            Assert.Equal(System.Environment.UserName, OnGame(() => Global.controller.getGamertag()));
            Assert.Equal(new[] { "Play PicBox", "Awardments", "How to Play", "More Games", "Credits", "Unlock Game" }, Field<string[]>(title, "menu"));
            Press(Pad.Down, 2);
            Assert.Equal(2, Field<int>(title, "currentSelection"));
            // Three Ups from 2 go 1, 0, then wrap to 5.
            Press(Pad.Up, 3);
            Assert.Equal(5, Field<int>(title, "currentSelection"));

            Press(Pad.B);
            Assert.Equal(TitleScreen.CurrentMenu.PressStart, Field<TitleScreen.CurrentMenu>(title, "currentMenu"));
            // Going back into the menu resets the selection to 0 with no fade left running.
            Press(Pad.A);
            Assert.Equal(TitleScreen.CurrentMenu.MainMenu, Field<TitleScreen.CurrentMenu>(title, "currentMenu"));
            Assert.Equal(0, Field<int>(title, "currentSelection"));
            Assert.False(OnGame(() => Global.fade.isWorking()));
        }
    }
}
