// Stand-in for XNA's video playback (Video, VideoPlayer), a renderer that MonoGame's DesktopGL lacks:
// its own Video and VideoPlayer throw NotImplementedException. Compiled into the game under the same
// full names, so these take their place. A video is its length and size, read from an .xnb through
// VideoReader below; the player keeps time and shows a blank frame of the video's size.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        internal GraphicsDevice GraphicsDevice;
        public TimeSpan Duration { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = new Video();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadInt32());
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            video.GraphicsDevice = ((IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            return video;
        }
    }

    public sealed class VideoPlayer
    {
        Video video;
        Texture2D frame;
        Stopwatch clock = new Stopwatch();
        bool paused;

        public float Volume { get; set; }

        public MediaState State
        {
            get
            {
                if (video == null || clock.Elapsed >= video.Duration)
                    return MediaState.Stopped;
                return paused ? MediaState.Paused : MediaState.Playing;
            }
        }

        public void Play(Video videoIn)
        {
            video = videoIn;
            paused = false;
            clock.Restart();
        }

        public void Pause()
        {
            paused = true;
            clock.Stop();
        }

        /// <summary>
        /// This is always the same blank texture of the video's size, unlike XNA, which gives the
        /// current frame's picture.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (frame == null)
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
            return frame;
        }
    }
}
