/*
 * Starts the game, builds the graphics settings and save-device handling, and loads shared content
 * into the Global fields the other classes read. Each frame, Update runs the current screen,
 * controller, screen fade and awardments unless the system guide is open. Draw renders the screen,
 * then the fade overlay, then the awardments. An exception in either Update or Draw becomes a fade
 * to a new title screen without the loading animation. Static helpers give the back-buffer size,
 * the safe zone, debug output and minute:second formatting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using EasyStorage;
namespace Picbox
{
    static class Program
    {
        static void Main(string[] args)
        {
            // The using block disposes the game and its graphics resources when Run returns.
            using (Picbox game = new Picbox())
            {
                game.Run();
            }
        }
    }
    public class Picbox : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        public static int BackBufferWidth = 1280, BackBufferHeight = 720;
        private static int safeZoneX = 127, safeZoneY = 72;
        /// <summary>
        /// With a 1280x720 buffer this gives a rectangle at (127, 72) that is 1026 by 576, so Right
        /// is 1153 and Bottom is 648.
        /// </summary>
        public static Rectangle TileSafeZone = new Rectangle(safeZoneX, safeZoneY, BackBufferWidth - safeZoneX * 2, BackBufferHeight - safeZoneY * 2);
        /// <summary>
        /// Starts 150 px off the top-left and is 150 px wider and taller than the buffer, so it
        /// spans -150 to 1280 across and -150 to 720 down.
        /// </summary>
        public static Rectangle ScreenZone = new Rectangle(-150, -150, BackBufferWidth + 150, BackBufferHeight + 150);
        public Screen currentScreen;

        public Picbox()
        {
            graphics = new GraphicsDeviceManager(this);

            graphics.PreferredBackBufferWidth = BackBufferWidth;
            graphics.PreferredBackBufferHeight = BackBufferHeight;
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.ApplyChanges();
            Content.RootDirectory = "Content";
        }
        protected override void Initialize()
        {
            // Add it to the drawing loop.
            this.Components.Add(new GamerServicesComponent(this));

            EasyStorageSettings.SetSupportedLanguages(Language.English, Language.French, Language.Italian,
                Language.German, Language.Spanish, Language.Japanese);
            SharedSaveDevice saveDevice = new SharedSaveDevice();
            Components.Add(saveDevice);
            //save handler

            Global.SaveDevice = saveDevice;

            //device users
            saveDevice.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;
            saveDevice.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;

            // Prompt the user for a device on which to save your game.
            saveDevice.PromptForDevice();

            Global.SaveDevice.SaveCompleted += new SaveCompletedEventHandler(saveDevice_SaveCompleted);

            Global.GraphicsDevice = GraphicsDevice;
            Global.controller = new Controller();
            Global.Content = Content;
            Global.sf = graphics.GraphicsDevice.PresentationParameters.BackBufferFormat;
            // Every Global field above must be set before this call, because base.Initialize runs
            // LoadContent, and the ScreenFade built there reads Global.Content.
            base.Initialize();
        }
        void saveDevice_SaveCompleted(object sender, FileActionCompletedEventArgs args)
        {
            Debug.WriteLine("SaveCompleted!");
        }
        /// <summary>
        /// Acts only in trial mode. It opens the marketplace when the gamer may purchase content
        /// and is signed in to Live, and otherwise shows a one-button warning.
        /// </summary>
        public void UnlockGame(SignedInGamer gamer, PlayerIndex index)
        {
            if (Guide.IsTrialMode)
            {
                // ok to buy content?
                if (gamer.Privileges.AllowPurchaseContent && gamer.IsSignedInToLive)
                {
                    // show in-game marketplace
                    Guide.ShowMarketplace(index);

                }
                else
                {
                    // Show the player a message they might not know how to respond to: "My profile settings don't allow me to unlock from the Marketplace."
                    List<String> buttons = new List<String>();
                    buttons.Add("OK");
                    Guide.BeginShowMessageBox("Live Profile Required", "The profile '" + gamer.Gamertag + "' is not able to buy content from the marketplace. Please select 'Unlock' with a Live enabled profile.", buttons, 0, MessageBoxIcon.Warning, null, null);
                }
            }
        }
        protected override void LoadContent()
        {
            //content
            Global.pixel = Content.Load<Texture2D>(@"Images\pixel");
            Global.awardmentImage = Content.Load<Texture2D>(@"Images\awardment");
            Global.awardmentBackgroundImage = Content.Load<Texture2D>(@"Images\awardmentPlate");
            Global.awardmentSound = Content.Load<SoundEffect>(@"Sounds\tada");
            Global.rand = new Random();
            Global.Font_Comic60 = Content.Load<SpriteFont>(@"Fonts\Comic60");
            Global.Font_Numbers = Content.Load<SpriteFont>(@"Fonts\Numbers");
            Global.largeFont = Content.Load<SpriteFont>(@"Fonts\Large");
            Global.Font_Buttons = Content.Load<SpriteFont>(@"Fonts\Buttons");
            Global.root = this;
            spriteBatch = new SpriteBatch(GraphicsDevice);
            //must be created before any manager
            currentScreen = new SplashScreen(Content, GraphicsDevice, "0");
            Global.fade = new ScreenFade(this);
            Global.spriteBatch = spriteBatch;
            // Gives awardments an object before any gamer's file has been loaded. The fade's wait
            // state replaces it when the owner does not match the signed-in gamertag.
            Global.awardments = new Awardments("");
            Global.messages = new GameScreen.Messages();
        }
        protected override void UnloadContent()
        {
        }
        protected override void Update(GameTime gameTime)
        {
            // While the guide is visible, the screen, controller, fade and awardments are all
            // paused, but the music fade below still runs.
            if (!Guide.IsVisible)
            {
                try
                {
                    if (currentScreen != null)
                        currentScreen.Update(gameTime);
                    Global.controller.Update(gameTime);
                    Global.fade.Update(gameTime);
                    
                    if (Global.awardments != null)
                        Global.awardments.Update(gameTime);
                }
                catch (Exception)
                {
                    //do something about crash
                    Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0",false), false);
                }
            }
            
            // Lowers the volume by 0.005 per update once a music fade is requested, so a
            // full-volume track reaches 0 after 200 updates.
            if (Global.musicFadeOut && Global.musicInstance.Volume>0)
                Global.musicInstance.Volume = MathHelper.Clamp(Global.musicInstance.Volume - 0.005f, 0, 1);
            base.Update(gameTime);
        }
        protected override void Draw(GameTime gameTime)
        {
            try
            {
                if (currentScreen != null)
                    currentScreen.Draw(spriteBatch);
                // The fade draws after the screen so the overlay covers it. Awardments draw last
                // and stay visible above the overlay.
                Global.fade.Draw(spriteBatch);
                
                if (Global.awardments != null)
                    Global.awardments.Draw(spriteBatch);
            }
            catch (Exception)
            {
                //do something about crash
                Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0", false), false);
            }
            base.Draw(gameTime);
        }
        public static void WriteLine(string toWrite)
        {
            Debug.WriteLine(toWrite);
        }
        public static string formatTime(TimeSpan t)
        {
            // Each field is written as two digits, so 5 minutes 7 seconds gives "05:07". Minutes
            // is the minutes component alone, so whole hours are left out.
            return (t.Minutes / 10).ToString() + (t.Minutes % 10).ToString() + ":" + (t.Seconds / 10).ToString() + (t.Seconds % 10).ToString();
        }
    }
}
