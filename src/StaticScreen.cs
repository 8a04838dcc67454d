/*
 * Shows one full-screen picture, loaded by name from the FullScreens content folder, centred over
 * the title background with a drop shadow and a Back prompt; pressing B plays the pop sound and
 * fades to the title screen. Draw and Update use the fields LoadInThread creates, so it must run
 * first, and it marks the screen Ready when done.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Picbox
{
	class StaticScreen : Screen
	{
		protected SoundEffect pop;
		protected Buttons buttons;
		Texture2D screen;
		string imageName;
		Background backGround;
		Vector2 loc;
		Color shadow = new Color(0, 0, 0, 150);

		public StaticScreen(string imageNameIn, ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn, SoundEffect popIn)
			: base(contentIn, graphicsDeviceIn, locIn)
		{
			imageName = imageNameIn;
			pop = popIn;
		}

		public override void LoadInThread()
		{
			screen = Content.Load<Texture2D>("FullScreens\\" + imageName);
			backGround = new Background(Global.Content.Load<Texture2D>("Title\\background"), Global.getBackgroundColor());
			loc = new Vector2(Picbox.BackBufferWidth / 2, Picbox.BackBufferHeight / 2);
			buttons = new Buttons("", "", "Back", new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Bottom));
			CurrentScreenState = ScreenState.Ready;
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			graphicsDevice.Clear(Color.Black);
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
			backGround.Draw(spriteBatch);
			spriteBatch.Draw(screen, loc, null, Color.White, 0, new Vector2(screen.Width / 2, screen.Height / 2), 1, SpriteEffects.None, 0.3f);
			// The copy is offset 30 pixels right and down at depth 0.31, and BackToFront sorting
			// draws it behind the image at 0.3, so only the offset edge shows as a shadow.
			spriteBatch.Draw(screen, loc + new Vector2(30), null, shadow, 0, new Vector2(screen.Width / 2, screen.Height / 2), 1, SpriteEffects.None, 0.31f);
			buttons.Draw(spriteBatch);
			spriteBatch.End();
		}

		public override void Update(GameTime gameTime)
		{
			buttons.Update();
			if (Global.controller.B_Pressed())
			{
				pop.Play(0.5f, 0, 0);
				Global.fade.startFade(new TitleScreen(Content, graphicsDevice, "0", false), false);
			}
			backGround.Update();
		}
	}
}
