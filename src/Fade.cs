/*
 * Runs a full-screen fade between game screens and the loading display shown while the next screen
 * gets ready. A caller hands the next screen to startFade, and Update then moves through
 * fadingOut, wait, saving and FadingIn before returning to idle. It darkens the overlay, loads or
 * saves awardments, then loads the new screen. Once at least two seconds have passed, the save
 * device is ready and the screen reports Ready, it swaps the screen in and brightens the overlay
 * away. The host game shares this object and calls Update and Draw every frame, and it reads and
 * sets the root's currentScreen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
namespace Picbox
{
    public class ScreenFade
    {
        /// <summary>
        /// States in the order Update moves through them after startFade; idle is both the starting
        /// and the finishing state.
        /// </summary>
        public enum FadeState
        {
            FadingIn,
            wait,
            saving,
            fadingOut,
            idle
        }
        private Picbox root;
        /// <summary>
        /// While idle, Draw renders nothing and isWorking reports false.
        /// </summary>
        private FadeState currentState = FadeState.idle;
        private Screen loadingScreen = null;
        /// <summary>
        /// The overlay colour; A sets its opacity, and Update also writes R, G and B from the new A
        /// each step.
        /// </summary>
        private Color alpha = new Color(0, 0, 0, 0);// alpha for fading
        /// <summary>
        /// Added to or subtracted from A once per Update. Going 0, 10, ... 250, then 260 clamped to
        /// 255 takes 26 updates, and the fade back down to 0 also takes 26.
        /// </summary>
        private byte fadeSpeed = 10; // fade in, fade out speed
        /// <summary>
        /// Counted down only in the saving state and reset to two seconds when that state ends, so
        /// every load shows the overlay for at least two seconds.
        /// </summary>
        private TimeSpan minimumWait = new TimeSpan(0, 0, 2);//min time to wait
        private string tip;
        private int currentTip = 0;
        
        /// <summary>
        /// Time spent in the saving state, written to debug output and then cleared.
        /// </summary>
        private TimeSpan loadTime = new TimeSpan();
        private Texture2D converting;
        public bool convertingSaveFile = false;
        private Texture2D loadingAnimation;
        private int totalFrames;
        private int frameSize;
        private Vector2 animationDrawLoc;
        private bool showLoading = false;
        private int currentFrame = 0;
        /// <summary>
        /// Time left before the loading animation moves to its next frame; each frame lasts 100 ms.
        /// </summary>
        private TimeSpan currentdisplayTime = new TimeSpan(0, 0, 0, 0, 100);//frame time
        private bool showAnimation = false;
        public ScreenFade(Picbox rootIn)
        {
            root = rootIn;
            loadingAnimation = Global.Content.Load<Texture2D>(@"Images\loading");
            converting = Global.Content.Load<Texture2D>(@"Images\Converting");
            // The animation strip holds square frames side by side, so for example an 800x100
            // image gives 8 frames of 100 px.
            totalFrames = loadingAnimation.Width / loadingAnimation.Height;
            frameSize = loadingAnimation.Height;
            // Places the animation's top-left corner one frame size above and left of the safe
            // zone's bottom-right corner, so the frame sits inside that corner.
            animationDrawLoc = new Vector2(Picbox.TileSafeZone.Right-frameSize, Picbox.TileSafeZone.Bottom - frameSize);
            // getTip increments before it reads, so this first call picks the entry at index 1.
            tip = getTip();
        }
        /// <summary>
        /// Returns the pending screen only while fading in, which is after it has been loaded and
        /// set as the root's screen; in every other state it returns null.
        /// </summary>
        public Screen getNextScreen()
        {
            if (currentState == FadeState.FadingIn)
            {
                return loadingScreen;
            }
            return null;
        }
        private string getTip()
        {
            string[] tips = { "You get a star for not making any mistakes.",
                                      "You can now rate Picbox via your games library!",
                                      "Press the left stick (L3) to change cursor speed.",
                                      "Hold down 'X' to highlight multiple squares.",
                                      "The Counter (Y) is a useful tool, be sure to use it.",
                                      "Tapping 'RB' allows you to cancel an uncommitted move.",
                                      "If you enjoy PicBox, be sure to tell your friends! =)",
                                      "Boast about your Awardments via the Awardments page!",
                                      "Press 'Back' ingame to enable colorblind mode.",
                                      "Hold down 'A' to remove multiple squares.",
                                      "Removing the wrong block adds 30 sec to your time.",
                                      "You get a star for finishing within the target time.",
                                      "Unlock a special seasonal Awardment each month!"
                              };
            // The index wraps to 0 after the last entry, so the tips rotate in order across loads.
            currentTip++;
            if (currentTip == tips.Length) currentTip = 0;
            return "Tip:\n" + tips[currentTip];
        }
        public void removeScreenRef()
        {
            loadingScreen = null;
        }
        public bool isWorking()
        {
            return !(currentState == FadeState.idle);
        }
        public FadeState getCurrentState()
        {
            return currentState;
        }
        /// <summary>
        /// The tip changes only for fades that show the loading animation. Alpha restarts at fully
        /// transparent, so calling this in the middle of a fade starts it over from fadingOut with
        /// the new screen.
        /// </summary>
        public void startFade(Screen screenIn, bool showLoadingAnimation)
        {
            if (showLoadingAnimation == true)
                tip = getTip();

            showAnimation = showLoadingAnimation;
            alpha = new Color(0, 0, 0, 0);
            loadingScreen = screenIn;
            currentState = FadeState.fadingOut;
            
            
        }
        public void Update(GameTime gameTime)
        {
            
            // The animation advances only while the loading display is visible, and it keeps its
            // frame position from one load to the next.
            if (showLoading == true)
            {
                currentdisplayTime -= gameTime.ElapsedGameTime;
                if (currentdisplayTime <= TimeSpan.Zero)
                {
                    currentdisplayTime = new TimeSpan(0, 0, 0, 0, 100);
                    currentFrame++;
                    if (currentFrame == totalFrames)
                        currentFrame = 0;
                }
            }
            if (currentState == FadeState.fadingOut)
            {
                
                // The byte is widened to int before the addition, so Clamp caps it at 255 and it
                // does not wrap around.
                alpha.A = (byte)MathHelper.Clamp(alpha.A + fadeSpeed, 0, 255);
                alpha.R = (byte)MathHelper.Clamp(alpha.A + fadeSpeed, 0, 255);
                alpha.G = (byte)MathHelper.Clamp(alpha.A + fadeSpeed, 0, 255);
                alpha.B = (byte)MathHelper.Clamp(alpha.A + fadeSpeed, 0, 255);

                // The overlay is fully opaque now, so the old screen is dropped while hidden. With
                // currentScreen null, the game stops updating and drawing it.
                if (alpha.A == 255)
                {
                    //begin screen load
                    currentState = FadeState.wait;
                    if (showAnimation == true)
                        showLoading = true;
                    root.currentScreen = null;

                }

            }
            else if (currentState==FadeState.wait && !Global.awardments.isDisplaying())
            {
                //save here
                if (Global.controller.gamer != null)
                {
                    // Awardments are reloaded when none exist or they belong to a different
                    // gamertag. Otherwise the current ones are saved, unless the device is busy.
                    if (Global.awardments == null || Global.awardments.owner != Global.controller.getGamertag())
                    {
                        try
                        {
                            // A failed load falls back to the old save format. If that also yields
                            // nothing, a fresh Awardments owned by the current gamertag is
                            // created.
                            Global.awardments = (Awardments)Global.Load("Awards", typeof(Awardments));
                        }
                        catch (Exception)
                        {
                            Global.awardments = null;
                            if (Global.OldSaveFileFound())
                                Global.awardments = (Awardments)Global.LoadOLD("Awards", typeof(Awardments));
                        }
                        if (Global.awardments == null)
                        {
                            if (Global.OldSaveFileFound())
                                Global.awardments = (Awardments)Global.LoadOLD("Awards", typeof(Awardments));
                            else
                                Global.awardments = new Awardments(Global.controller.getGamertag());
                        }
                    }
                    else if (!Global.SaveDevice.IsBusy)
                        Global.Save("Awards", Global.awardments, typeof(Awardments));

                }
                // The new screen starts loading only after the awardment load or save has been
                // issued. It loads once, because the state moves on right away.
                loadingScreen.Load();
                
                currentState = FadeState.saving;
                
            }
            else if (currentState == FadeState.saving)
            {
                //wait till screen is ready and device is free

                minimumWait -= gameTime.ElapsedGameTime;
                loadTime += gameTime.ElapsedGameTime;
                // All three conditions must hold at once. A screen that becomes Ready quickly
                // still waits out the two-second minimum, and a slow save device holds the overlay
                // until it is ready.
                if (minimumWait <= TimeSpan.Zero && Global.SaveDevice.IsReady &&
                    loadingScreen.getCurrentState() == Screen.ScreenState.Ready)
                {
                    //reset minimum wait
                    minimumWait = new TimeSpan(0, 0, 2);
                    showLoading = false;
                    //start fadein
                    root.currentScreen = loadingScreen;
                    Picbox.WriteLine("LOAD TIME: " + loadTime.ToString());
                    loadTime = new TimeSpan();
                    // Runs a collection while the screen is still fully covered, before play
                    // resumes.
                    GC.Collect();
                    currentState = FadeState.FadingIn;
                }
            }

            else if (currentState == FadeState.FadingIn)
            {
                // Mirrors the fade-out: A drops by fadeSpeed and is clamped at 0, so it falls from
                // 255 to 0 in 26 updates.
                alpha.A = (byte)MathHelper.Clamp(alpha.A - fadeSpeed, 0, 255);
                alpha.R = (byte)MathHelper.Clamp(alpha.A - fadeSpeed, 0, 255);
                alpha.G = (byte)MathHelper.Clamp(alpha.A - fadeSpeed, 0, 255);
                alpha.B = (byte)MathHelper.Clamp(alpha.A - fadeSpeed, 0, 255);
                if (alpha.A == 0)
                {
                    // When the overlay is fully clear, the screen is set running and the reference
                    // is released, so getNextScreen returns null from here on.
                    currentState = FadeState.idle;
                    loadingScreen.CurrentScreenState = Screen.ScreenState.Running;
                    loadingScreen = null;
                }
            }
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            if (currentState != FadeState.idle)
            {
                // BackToFront sorting draws higher layer depths first. The overlay at 0.0001
                // therefore sits behind the tip, animation and converting image, which use depth
                // 0.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                //drw using alpha
                spriteBatch.Draw(Global.pixel, new Rectangle(0, 0, Picbox.BackBufferWidth, Picbox.BackBufferHeight), null, alpha, 0, new Vector2(), SpriteEffects.None, .0001f);
                if (showLoading == true)
                {
                    Vector2 stringSize = Global.Font_Buttons.MeasureString(tip);
                    // The origin is set to the text's measured height, so the half-scale tip rests
                    // its baseline area on the safe zone's bottom edge and grows upward from
                    // there.
                    spriteBatch.DrawString(Global.Font_Buttons, tip, new Vector2(Picbox.TileSafeZone.Left, Picbox.TileSafeZone.Bottom),
                        Color.Black, 0, new Vector2(0, stringSize.Y), .5f, SpriteEffects.None, 0);
                    //animate loading
                    spriteBatch.Draw(loadingAnimation, animationDrawLoc, new Rectangle(frameSize * currentFrame, 0, frameSize, frameSize), Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                    if (convertingSaveFile == true)
                    {
                        // Centred on the back buffer by using the image's own centre as the
                        // origin. It appears only while loading is shown and a caller has set
                        // convertingSaveFile.
                        spriteBatch.Draw(converting, new Vector2(Picbox.BackBufferWidth/2, Picbox.BackBufferHeight/2), null, Color.White, 0, 
                            new Vector2(converting.Width/2, converting.Height/2), 1, SpriteEffects.None, 0);
                    }
                }

                spriteBatch.End();
            }
        }
    }
}
