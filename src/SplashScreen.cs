/*
 * Splash screen that reveals three words one at a time on a black background, plays a pop sound
 * for each with a rising pitch, and then fades to the title screen. A single countdown timer
 * drives every stage: a 2-second wait, 200 ms between words, and 2 seconds after the last word.
 * The complete and loadingTitleScreen flags make sure the fade starts only once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Picbox
{
    public class SplashScreen : Screen
    {
        SpriteFont font;
        SoundEffect pop;

        string[] text = { "Quiet", "Otter", "Studios" };

        /// <summary>
        /// The initial countdown before the first word appears. Update resets it to 200 ms between
        /// words and to 2 seconds after the last one.
        /// </summary>
        TimeSpan timer = new TimeSpan(0, 0, 2);

        /// <summary>
        /// The pop pitch goes up by 0.05 per word, so the three pops play at 0, 0.05 and 0.1.
        /// </summary>
        float pitch = 0.0f;
        int currentlyShowing = 0;

        bool complete = false;

        bool loadingTitleScreen = false;
        
        public SplashScreen(ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn) : base(contentIn, graphicsDeviceIn, locIn)
        {
            pop = Content.Load<SoundEffect>("Sounds\\pop");
            font = Content.Load<SpriteFont>("Fonts\\splashFont");
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            int top = 220;
            
            graphicsDevice.Clear(Color.Black);
            
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            for (int a = 0; a < text.Length; a++)
            {
                Vector2 strLength = font.MeasureString(text[a]);
                if (a < currentlyShowing)
                    spriteBatch.DrawString(font, text[a], new Vector2(Picbox.BackBufferWidth / 2 - (strLength.X / 2), top + (50 * a)), Color.White);
            }

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            timer -= gameTime.ElapsedGameTime;

            if (timer <= TimeSpan.Zero && !complete)
            {
                if (currentlyShowing < text.Length)
                {
                    // Each expiry reveals one more word. After the third word, the longer 2-second
                    // hold starts and complete is set, which moves Update to the branch below.
                    currentlyShowing++;
                    pop.Play(0.5f, pitch, 0);
                    pitch += 0.05f;
                    if (currentlyShowing == text.Length)
                    {
                        timer = new TimeSpan(0, 0, 2);
                        complete = true;
                    }
                    else
                        timer = new TimeSpan(0, 0, 0, 0, 200);
                }
            }
            else if (timer <= TimeSpan.Zero && complete && !loadingTitleScreen)
            {
                Global.fade.startFade(new TitleScreen(Content, graphicsDevice, "0", false), false);
                // Setting this flag keeps later frames, whose timer is still at or below zero,
                // from starting another fade and building another title screen.
                loadingTitleScreen = true;
            }
        }
    }
}
