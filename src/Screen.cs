/*
 * Base class for game screens, holding the content manager, graphics device, data paths and a
 * lifecycle state. A screen starts in Loading. Load runs the overridable LoadInThread on a new
 * thread, which a subclass uses to set Ready, and Start moves it to Running.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;

namespace Picbox
{
    public class Screen
    {
        protected ContentManager Content;
        protected GraphicsDevice graphicsDevice;
        protected string dataLoc, directoryLoc;
        public ScreenState CurrentScreenState;
        protected Thread loadThread;

        public enum ScreenState { Loading, Ready, Running, Complete }

        /// <summary>
        /// locIn names a folder: "Beginner" gives "Content\Data\Beginner\data.txt" and directory
        /// "Content\Data\Beginner\".
        /// </summary>
        public Screen(ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn)
        {
            Content = contentIn;
            graphicsDevice = graphicsDeviceIn;
            CurrentScreenState = ScreenState.Loading;
            dataLoc = "Content\\Data\\" + locIn + "\\data.txt";
            directoryLoc = "Content\\Data\\" + locIn + "\\";
        }
        public virtual void Draw(SpriteBatch spriteBatch)
        {

        }
        public virtual void Update(GameTime gameTime)
        {

        }
        public virtual void LoadInThread()
        {

        }
        public virtual void Save()
        {

        }
        /// <summary>
        /// Returns at once; LoadInThread runs on its own thread, so callers watch
        /// CurrentScreenState to see when loading ends.
        /// </summary>
        public void Load()
        {
            loadThread = new Thread(new ThreadStart(LoadInThread));
            loadThread.Start();
        }
        public ScreenState getCurrentState()
        {
            return CurrentScreenState;
        }
        public void Start()
        {
            CurrentScreenState = ScreenState.Running;
        }
    }
}
