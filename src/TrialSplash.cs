/*
 * Turns the static image screen into a trial splash whose prompts read Play and Back; A, while no
 * fade is running, fades to the trial puzzle select screen, and B still returns to the title.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Picbox
{
	class TrialSplash : StaticScreen
	{
		public TrialSplash(string imageNameIn, ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn, SoundEffect popIn)
			: base(imageNameIn, contentIn, graphicsDeviceIn, locIn, popIn)
		{
		}

		public override void LoadInThread()
		{
			// Must come first, because the base creates buttons, which the next line relabels.
			base.LoadInThread();
			buttons.updateButtons("", "Play", "Back");
		}

		public override void Update(GameTime gameTime)
		{
			if (Global.controller.A_Pressed() && !Global.fade.isWorking())
			{
				pop.Play(0.5f, 0, 0);
				Global.fade.startFade(new PuzzleSelectScreen(Content, graphicsDevice, "Trial"), true);
			}
			base.Update(gameTime);
		}
	}
}
