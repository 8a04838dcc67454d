/*
 * Screen that plays the how-to-play video full screen with a Back button, and offers Replay once
 * playback stops. LoadInThread loads the video, player and buttons and marks the screen Ready.
 * Once the screen is running, Update waits out a 500 ms delay and starts the video after any
 * screen fade finishes. After the video stops it unlocks the watchVid award and offers a replay. B
 * pauses the video and fades to the title screen, and every frame also pauses the media player and
 * asks the game music to fade.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace Picbox
{
    public class HowToPlay : Screen
    {
        private SoundEffect pop;

        private Video video;
        private VideoPlayer player;
        private Texture2D videoTexture;

        private Buttons buttons;

        /// <summary>
        /// Set when playback first starts, not when it ends; it separates the automatic first start
        /// from later replays.
        /// </summary>
        bool firstPlayCompleted = false;
        /// <summary>
        /// Counts down only while the screen is Running; until it reaches zero, Update's main
        /// branch does not run, including the B check.
        /// </summary>
        TimeSpan startDelay = new TimeSpan(0, 0, 0, 0, 500);

        public HowToPlay(ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn, SoundEffect popIn)
            : base(contentIn, graphicsDeviceIn, locIn)
        {
            pop = popIn;
        }

        public override void LoadInThread()
        {
            video = Content.Load<Video>("Video\\video");
            player = new VideoPlayer();
            player.Volume = 1.0f;
            buttons = new Buttons("", "", "Back", new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Bottom));

            CurrentScreenState = Screen.ScreenState.Ready;
        }


        public override void Draw(SpriteBatch spriteBatch)
        {
            graphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            // The video frame is drawn only while playing, so after it stops only the black clear
            // and the buttons remain. Depth 0.9 keeps the video behind sprites with smaller depth
            // under BackToFront sorting.
            if (player.State == MediaState.Playing)
            {
                videoTexture = player.GetTexture();

                spriteBatch.Draw(videoTexture, new Rectangle(0, 0, Picbox.BackBufferWidth, Picbox.BackBufferHeight),
                    null, Color.White, 0, new Vector2(), SpriteEffects.None, 0.9f);
            }

            buttons.Draw(spriteBatch);

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            buttons.Update();

            if (startDelay > TimeSpan.Zero && CurrentScreenState == ScreenState.Running)
                startDelay -= gameTime.ElapsedGameTime;
            else
            {
                // With the player stopped and firstPlayCompleted set, A replays the video; without
                // A, the award is unlocked and Replay is shown. The first start waits until no
                // fade is active.
                if (player.State == MediaState.Stopped && Global.controller.A_Pressed() && firstPlayCompleted)
                {
                    player.Play(video);
                    buttons.updateButtons("", "", "Back");
                }
                else if (player.State == MediaState.Stopped && firstPlayCompleted)
                {
                    if (!Global.awardments.watchVid.unlocked)
                        Global.awardments.watchVid.unlock();
                    buttons.updateButtons("", "Replay", "Back");
                }
                else if (!Global.fade.isWorking() && !firstPlayCompleted && startDelay <= TimeSpan.Zero)
                {
                    player.Play(video);
                    firstPlayCompleted = true;
                }
                if (Global.controller.B_Pressed())
                {
                    player.Pause();
                    pop.Play(0.5f, 0, 0);
                    Global.fade.startFade(new TitleScreen(Content, graphicsDevice, "0", false), false);
                }
            }
            // Runs every frame regardless of the delay, keeping background media paused and the
            // game music flagged to fade while this screen is up.
            if (MediaPlayer.State == MediaState.Playing)
                MediaPlayer.Pause();
            Global.stopSong();
        }
    }
}
