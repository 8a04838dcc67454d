/*
 * Builds a gamer's avatar asynchronously and plays it into an off-screen texture whose animation
 * responds to mood calls. The constructor starts fetching the avatar description and creates the
 * render target. The fetch callback then sets up the renderer, the camera and a first Wave clip,
 * and raises avatarLoaded. Update advances the current clip, and when a clip ends it falls back to
 * a random idle stance; mood_Happy and mood_Sad swap in a random clip from their pools. Render
 * draws the current pose into the target, and getTexture hands that texture to the caller for
 * drawing.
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
    public class Avatar
    {

        private AvatarBlendedAnimation blendedAnimation;
        private AvatarDescription avatarDesc;
        private AvatarRenderer avatarRenderer;
        RenderTarget2D render;

        /// <summary>
        /// Tracks which pool the playing clip came from, so a mood call does not restart a clip of
        /// the same mood.
        /// </summary>
        enum AvatarMood
        {
            Happy,
            Sad,
            Idle,
        }

        AvatarMood currentMood = AvatarMood.Idle;
        public bool avatarLoaded = false;

        /// <summary>
        /// Clip pools for each mood; one entry is chosen at random with Global.rand each time that
        /// mood starts.
        /// </summary>
        AvatarAnimation[] happy = new AvatarAnimation[2]
        {
            new AvatarAnimation(AvatarAnimationPreset.Celebrate),
            new AvatarAnimation(AvatarAnimationPreset.Clap),
        };

        AvatarAnimation[] sad = new AvatarAnimation[8]
        {
            new AvatarAnimation(AvatarAnimationPreset.FemaleAngry),
            new AvatarAnimation(AvatarAnimationPreset.FemaleConfused),
            new AvatarAnimation(AvatarAnimationPreset.FemaleCry),
            new AvatarAnimation(AvatarAnimationPreset.FemaleShocked),
            new AvatarAnimation(AvatarAnimationPreset.MaleAngry),
            new AvatarAnimation(AvatarAnimationPreset.MaleConfused),
            new AvatarAnimation(AvatarAnimationPreset.MaleCry),
            new AvatarAnimation(AvatarAnimationPreset.MaleShocked),
        };

        AvatarAnimation[] idle = new AvatarAnimation[8]
        {
            new AvatarAnimation(AvatarAnimationPreset.Stand0),
            new AvatarAnimation(AvatarAnimationPreset.Stand1),
            new AvatarAnimation(AvatarAnimationPreset.Stand2),
            new AvatarAnimation(AvatarAnimationPreset.Stand3),
            new AvatarAnimation(AvatarAnimationPreset.Stand4),
            new AvatarAnimation(AvatarAnimationPreset.Stand5),
            new AvatarAnimation(AvatarAnimationPreset.Stand6),
            new AvatarAnimation(AvatarAnimationPreset.Stand7)
        };

        public Avatar(Gamer gamer)
        {
                try
                {
                    AvatarDescription.BeginGetFromGamer(gamer, new AsyncCallback(LoadGamerAvatar), null);
                    // A 512 by 288 target with mipmaps, in the Global.sf surface format, with a
                    // depth-stencil buffer for the 3D draw.
                    render = new RenderTarget2D(Global.GraphicsDevice, 512, 288, true, Global.sf, DepthFormat.Depth24Stencil8);
                }
                catch (Exception)
                {
                    // If starting the fetch or creating the target throws, the game fades back to
                    // the title screen instead of showing an avatar.
                    Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0", false), false);
                }
        }

        private void LoadGamerAvatar(IAsyncResult result)
        {
            try
            {
                avatarDesc =
                    AvatarDescription.EndGetFromGamer(result);
            }
            catch (Exception)
            {
                // A failed fetch and an invalid description both fall back to a random avatar, so
                // a renderer is created in either case.
                avatarDesc = AvatarDescription.CreateRandom();
            }

            if (avatarDesc.IsValid)
                avatarRenderer =
                    new AvatarRenderer(avatarDesc);
            else
            {
                avatarDesc = AvatarDescription.CreateRandom();
                avatarRenderer =
                    new AvatarRenderer(avatarDesc);
            }
            // Turns the model a half turn about the vertical axis; the camera below sits 2.8 units
            // along +Z at height 1 and looks level at the point one unit above the origin.
            avatarRenderer.World =
                    Matrix.CreateRotationY(MathHelper.ToRadians(180));

            avatarRenderer.Projection =
                Matrix.CreatePerspectiveFieldOfView(
                    MathHelper.ToRadians(45.0f),
                    Global.GraphicsDevice.Viewport.AspectRatio, 0.01f, 200f);


            avatarRenderer.View =
                Matrix.CreateLookAt(
                    new Vector3(0.0f, 1.0f, 2.8f),
                    new Vector3(0, 1.0f, 0.0f),
                    Vector3.Up);

            blendedAnimation = new AvatarBlendedAnimation(new AvatarAnimation(AvatarAnimationPreset.Wave));
            // Set last, so a true value means the renderer and blendedAnimation both exist.
            avatarLoaded = true;
        }

        public void Update(GameTime gameTime)
        {
            if (avatarRenderer != null)
            {
                if (avatarRenderer.State == AvatarRendererState.Ready)
                {
                    // With looping off, the clip halts at its end, where the position equals
                    // Length. For example, once the opening Wave finishes, one of the eight Stand
                    // clips is picked and the mood returns to Idle. Idle clips end too, so a new
                    // stance is chosen each time one completes.
                    blendedAnimation.Update(gameTime.ElapsedGameTime, false);

                    if (blendedAnimation.CurrentPosition == blendedAnimation.Length)
                    {
                        blendedAnimation.Play(idle[Global.rand.Next(idle.Length)]);
                        currentMood = AvatarMood.Idle;
                    }

                }
            }
        }

        public void Render()
        {
            // Draws into the off-screen target after clearing it to transparent, so only the
            // avatar shows when the texture is drawn. The back buffer is restored afterwards.
            Global.GraphicsDevice.SetRenderTarget(render);
            Global.GraphicsDevice.Clear(Color.Transparent);

            if (avatarRenderer != null && blendedAnimation != null)
                avatarRenderer.Draw(blendedAnimation);

            Global.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Uses blendedAnimation, so call it only after avatarLoaded is true; the mood stays Happy
        /// until Update sees the clip end.
        /// </summary>
        public void mood_Happy()
        {
            if (currentMood != AvatarMood.Happy)
            {
                blendedAnimation.Play(happy[Global.rand.Next(happy.Length)]);
                currentMood = AvatarMood.Happy;
            }
        }

        public void mood_Sad()
        {
            if (currentMood != AvatarMood.Sad)
            {
                blendedAnimation.Play(sad[Global.rand.Next(sad.Length)]);
                currentMood = AvatarMood.Sad;
            }
        }

        public Texture2D getTexture()
        {
            return render;
        }

    }
}
