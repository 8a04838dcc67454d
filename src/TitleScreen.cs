/*
 * Title screen with a press-start prompt and a main menu that has a puzzle sub-menu. Update slides
 * the logo in from the left and takes no menu input until it reaches its target. After that, A or
 * Start on any pad that has a signed-in gamer opens the main menu. Menu choices go as text to
 * handleSelection, which switches menus or fades to another screen. Draw shows the logo with a
 * shadow and either the pulsing prompt or the list of entries, with the selected entry pulsing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;

namespace Picbox
{
    class TitleScreen : Screen
    {
        Texture2D logo;
        /// <summary>
        /// logoPos starts one logo width left of the screen and moves along X only until it equals
        /// logoPosTarget.
        /// </summary>
        Vector2 logoPos, logoPosTarget;
        Vector2 pressStartPosTarget;
        Background backGround;

        public enum CurrentMenu { PressStart, MainMenu }
        CurrentMenu currentMenu = CurrentMenu.PressStart;

        /// <summary>
        /// Holiday names; GetText turns an entered index into "&lt;name&gt; Puzzles" for
        /// handleSelection.
        /// </summary>
        static string[] holidays = new string[]{
            "New Years",
            "Valentine's",
            "St. Patrick's",
            "April Fools",
            "Mother's Day",
            "Father's Day",
            "Independence Day",
            "Summer",
            "Labor Day",
            "Halloween",
            "Thanksgiving",
            "Christmas"
        };

        /// <summary>
        /// Static and changed in place: index 5 becomes "Unlock Game" in trial mode and goes back
        /// to "Exit" when trial mode ends, for every TitleScreen instance.
        /// </summary>
        static string[] mainMenu = new string[] {
            "Play PicBox",
            "Awardments",
            "How to Play",
            "More Games",
            "Credits",
            "Exit"
        };

        static string[] subMenu = new string[]{
            "Beginner Puzzles",
            "Easy Puzzles",
            "Medium Puzzles",
            "Hard Puzzles",
            "Custom Puzzles",
            "Back"
        };
        /// <summary>
        /// Points at mainMenu or subMenu; Update compares by reference to tell which one is open.
        /// </summary>
        string[] menu;


        SoundEffect pop;
        SoundEffect click;
        Buttons buttons;

        string text = "Press Start";
        Color shadow = new Color(0, 0, 0, 150);
        /// <summary>
        /// Pulses between about 0.97 and 1.03, 0.002 per update.
        /// </summary>
        float selectedTextSize = 1;
        bool selectedTextEnlarging = true;
        int currentSelection = 0;
        float seVol = 0.5f;


        /// <summary>
        /// With firstLoad, assets load at once on the calling thread; otherwise they wait until
        /// LoadInThread runs, e.g. through the base Load.
        /// </summary>
        public TitleScreen(ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn, bool firstLoad)
            : base(contentIn, graphicsDeviceIn, locIn)
        {
            if (firstLoad)
                LoadInThread();
        }

        /// <summary>
        /// Loads the logo, background, sounds and song, computes the logo and menu positions from
        /// the back buffer size, then marks the screen Ready.
        /// </summary>
        public override void LoadInThread()
        {
            logo = Content.Load<Texture2D>("Title\\logo");
            // The logo's top sits one logo height above the screen centre; the logo is drawn with
            // a top-centre origin, so X is the screen centre.
            logoPosTarget = new Vector2(Picbox.BackBufferWidth / 2, Picbox.BackBufferHeight / 2) - new Vector2(0, logo.Height);
            logoPos = new Vector2(-logo.Width, logoPosTarget.Y);
            backGround = new Background(Global.Content.Load<Texture2D>("Title\\background"), Global.getBackgroundColor());
            pop = Global.Content.Load<SoundEffect>("Sounds\\pop");
            click = Global.Content.Load<SoundEffect>("Sounds\\click");
            pressStartPosTarget = new Vector2(Picbox.BackBufferWidth / 2, Picbox.BackBufferHeight / 2) + new Vector2(0, 20);
            menu = mainMenu;
            Global.loadSong("city-of-sun");
            buttons = new Buttons("", "Select", "Back", new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Bottom));

            if (Guide.IsTrialMode)
                mainMenu[5] = "Unlock Game";

            Global.playSong();

            CurrentScreenState = ScreenState.Ready;
        }
        /// <summary>
        /// Menu text is drawn only after the logo has arrived, matching the input rule in Update.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            graphicsDevice.Clear(Color.LightCyan);
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
            backGround.Draw(spriteBatch);
            //Draw the Logo
            spriteBatch.Draw(logo, logoPos, null, Color.White, 0, new Vector2(logo.Width / 2, 0), 1, SpriteEffects.None, 0.9f);
            // Shadow: the same logo tinted translucent black and offset 30 pixels right and down.
            spriteBatch.Draw(logo, logoPos + new Vector2(30), null, shadow, 0, new Vector2(logo.Width / 2, 0), 1, SpriteEffects.None, 0.91f);
            if (logoPos.X == logoPosTarget.X)
            {
                //Menu Buttons
                if (currentMenu == CurrentMenu.PressStart)
                {
                    Global.DrawText(spriteBatch, text, Color.Black, Color.Yellow, selectedTextSize, 0, pressStartPosTarget + new Vector2(0, 60), Global.largeFont, 0.8f);
                }
                else if (currentMenu == CurrentMenu.MainMenu)
                {
                    for (int i = 0; i < menu.Length; i++)
                    {
                        if (i == currentSelection)
                        {
                            // Entries are 45 pixels apart; only the selected one uses the pulsing
                            // size, and the rest use a dimmer colour at size 1.
                            Global.DrawText(spriteBatch, menu[i], Color.Black, Color.Yellow, selectedTextSize, 0, pressStartPosTarget + new Vector2(0, 45 * i), Global.largeFont, 0.8f);
                        }
                        else
                        {
                            Global.DrawText(spriteBatch, menu[i], Color.Black, new Color(150, 150, 0, 150), 1, 0, pressStartPosTarget + new Vector2(0, 45 * i), Global.largeFont, 0.8f);
                        }
                    }
                }
            }


            if (currentMenu != CurrentMenu.PressStart)
                buttons.Draw(spriteBatch);
            spriteBatch.End();
        }

        /// <summary>
        /// Callback for the on-screen keyboard; the text is read as a holidays index, so "9" opens
        /// "Halloween Puzzles".
        /// </summary>
        private void GetText(IAsyncResult result)
        {
            string text = Guide.EndShowKeyboardInput(result);

            try
            {
                // Non-numeric or negative input ends in an exception that the empty catch
                // swallows, so nothing happens.
                int temp = int.Parse(text);
                if (temp < holidays.Length)
                    handleSelection(holidays[temp] + " Puzzles");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One update: reset on a profile change, button update, trial label refresh, menu input
        /// once the logo has arrived, selection pulse, logo slide, background.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            //handle gamer signin/signout
            if (Global.controller.profileChanged() && currentMenu != CurrentMenu.PressStart)
            {
                // Sends the player back to the prompt so the next press picks up the new profile.
                currentMenu = CurrentMenu.PressStart;
            }

            //Get Input
            buttons.Update();

            if (!Guide.IsTrialMode)
            {
                if (mainMenu[5] == "Unlock Game")
                    mainMenu[5] = "Exit";
            }
            if (logoPos.X == logoPosTarget.X)
            {
                if (currentMenu == CurrentMenu.PressStart)
                {
                    //pressed start?
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                    {
                        // Checks all four pads; the first one with a signed-in gamer becomes the
                        // controller index.
                        if ((GamePad.GetState(i).Buttons.A == ButtonState.Pressed || GamePad.GetState(i).Buttons.Start == ButtonState.Pressed))
                        {
                            if (Gamer.SignedInGamers[i] != null)
                            {
                                Global.controller.setIndex(i);
                                currentMenu = CurrentMenu.MainMenu;
                                pop.Play(seVol, 0, 0);
                            }
                            //not signed in yet, show signin screen
                            else if (!Guide.IsVisible)
                            {
                                // Opens the sign-in guide for one user unless a guide is already
                                // on screen.
                                Guide.ShowSignIn(1, false);
                            }
                        }
                    }
                }
                else if (currentMenu == CurrentMenu.MainMenu)
                {
                    if (Global.controller.Menu_Down_Pressed(gameTime))
                    {
                        currentSelection++;
                        // Both directions wrap: down from the last entry goes to 0, up from 0 goes
                        // to the last.
                        if (currentSelection == menu.Length)
                            currentSelection = 0;
                        click.Play(seVol, 0, 0);
                    }
                    else if (Global.controller.Menu_Up_Pressed(gameTime))
                    {
                        currentSelection--;
                        if (currentSelection < 0)
                            currentSelection = menu.Length - 1;
                        click.Play(seVol, 0, 0);
                    }
                    else if (Global.controller.B_Pressed())
                    {
                        // B backs out one level: sub-menu to main menu, main menu to the prompt,
                        // with the selection reset to the top.
                        if (menu == mainMenu)
                        {
                            currentSelection = 0;
                            currentMenu = CurrentMenu.PressStart;
                        }
                        else if (menu == subMenu)
                        {
                            currentSelection = 0;
                            menu = mainMenu;
                        }
                        pop.Play(seVol, -0.2f, 0);
                    }
                    else if (Global.controller.A_Pressed())
                    {
                        // The entry's text is the command; handleSelection matches the exact
                        // string.
                        handleSelection(menu[currentSelection]);
                        pop.Play(seVol, 0, 0);
                    }
                }
            }



            //Animate the selection
            float animationSpeed = 0.002f;
            if (selectedTextEnlarging)
            {
                selectedTextSize += animationSpeed;
                if (selectedTextSize >= 1.03f)
                    selectedTextEnlarging = false;
            }
            else
            {
                selectedTextSize -= animationSpeed;
                if (selectedTextSize <= 0.97f)
                    selectedTextEnlarging = true;
            }

            //Slowly Move logo in
            if (logoPos.X != logoPosTarget.X)
            {
                // Moves 55 pixels per update; clamping to the target ends exactly on it, so the
                // equality checks in Update and Draw become true.
                logoPos.X = MathHelper.Clamp((logoPos.X+55), logoPos.X, logoPosTarget.X);
            }

            backGround.Update();
        }
        /// <summary>
        /// Runs the action for a menu string; strings it does not match do nothing.
        /// </summary>
        private void handleSelection(string s)
        {
            if (s == "Play PicBox")
            {
                // Opening the sub-menu keeps currentSelection; both arrays have six entries, so it
                // stays in range.
                if (!Guide.IsTrialMode)
                    menu = subMenu;
                else
                    Global.fade.startFade(new TrialSplash("trialScreen", Content, graphicsDevice, "", pop), false);
            }
            else if (s == "Custom Puzzles")
            {
                
                    Global.fade.startFade(new EditScreen(Content, graphicsDevice, ""), true );
            }
            else if (s == "Awardments")
            {
                Global.fade.startFade(new AwardmentsScreen("awardments", Content, graphicsDevice, "", pop), false);
            }
            else if (s == "How to Play")
                Global.fade.startFade(new HowToPlay(Content, graphicsDevice, "", pop), false);
            else if (s == "Credits")
            {
                Global.fade.startFade(new StaticScreen("credits", Content, graphicsDevice, "", pop), false);
            }
            else if (s == "More Games")
            {
                Global.fade.startFade(new StaticScreen("moreGames", Content, graphicsDevice, "", pop), false);
            }
            else if (s == "Exit")
                Global.root.Exit();
            else if (s == "Unlock Game")
                Global.root.UnlockGame(Global.controller.gamer, Global.controller.getIndex());
            else if (s == "Beginner Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Beginner"), true);
            else if (s == "Easy Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Easy"), true);
            else if (s == "Medium Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Medium"), true);
            else if (s == "Hard Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Hard"), true);

            else if (s == "Back")
            {
                // Same as pressing B in the sub-menu, returning to the main list at the top.
                menu = mainMenu;
                currentSelection = 0;
            }
            else if (s == "New Years Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "New Years"), true);
            else if (s == "Valentine's Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Valentine's"), true);
            else if (s == "St. Patrick's Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "St. Patrick's"), true);
            else if (s == "April Fools Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "April Fools"), true);
            else if (s == "Mother's Day Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Mother's Day"), true);
            else if (s == "Father's Day Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Father's Day"), true);
            else if (s == "Independence Day Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Independence Day"), true);
            else if (s == "Summer Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Summer"), true);
            else if (s == "Labor Day Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Labor Day"), true);
            else if (s == "Halloween Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Halloween"), true);
            else if (s == "Thanksgiving Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Thanksgiving"), true);
            else if (s == "Christmas Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Christmas"), true);
            else if (s == "Trial Puzzles")
                Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Trial"), true);
        }
    }
}
