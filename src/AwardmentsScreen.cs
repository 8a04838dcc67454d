/*
 * Shows the game's awardments as a 7 by 4 grid of icons over a framed panel, lets the player move
 * a highlight over them and share an unlocked one as a message. LoadInThread fills the grid from
 * the shared Global.awardments object and then marks the screen Ready. Update and Draw both read
 * the awards grid through currentSelection, whose X picks the column (0 to 6) and Y the row (0 to
 * 3). Global.awardmentImage must already be loaded when the screen is constructed, because a field
 * initializer reads its size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Picbox
{
	public class AwardmentsScreen : Screen
	{
		SoundEffect click, pop;
		Texture2D screen;
		string imageName;
		Background backGround;
		Vector2 loc;
		Buttons buttons;
		/// <summary>
		/// Grid coordinates of the highlighted icon, stored as floats and cast to int wherever
		/// awards is indexed.
		/// </summary>
		Vector2 currentSelection;
		/// <summary>
		/// Indexed [column, row], so the first index runs 0 to 6 and the second 0 to 3.
		/// </summary>
		Awardment[,] awards;
		Color shadow = new Color(0, 0, 0, 150);
		Vector2 awardsTopLeft = new Vector2(330, 250);
		int spacing = 100;
		/// <summary>
		/// The icon's centre, so icons are positioned, scaled and shadowed around their midpoint
		/// rather than their top-left corner.
		/// </summary>
		Vector2 origin = new Vector2(Global.awardmentImage.Width / 2, Global.awardmentImage.Height / 2);

		public AwardmentsScreen(string imageNameIn, ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn, SoundEffect popIn)
			: base(contentIn, graphicsDeviceIn, locIn)
		{
			imageName = imageNameIn;
			pop = popIn;
		}

		public override void LoadInThread()
		{
			click = Global.Content.Load<SoundEffect>("Sounds\\click");
			screen = Content.Load<Texture2D>("FullScreens\\" + imageName);
			backGround = new Background(Global.Content.Load<Texture2D>("Title\\background"), Global.getBackgroundColor());
			loc = new Vector2(Picbox.BackBufferWidth / 2, Picbox.BackBufferHeight / 2);

			// Starts with only Back shown; Boast is added later by updateButtonsText.
			buttons = new Buttons("", "", "Back", new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Bottom));

			// The 28 cells match the Draw loop bounds and the clamp limits in Update; changing the
			// size means changing all three.
			awards = new Awardment[7, 4];

			// Each block fills one row left to right: the first row holds puzzle and star counts,
			// and later rows hold block counts, special plays and holidays.
			awards[0, 0] = Global.awardments.twentyFivePuzzleComplete;
			awards[1, 0] = Global.awardments.fiftyPuzzleComplete;
			awards[2, 0] = Global.awardments.seventyFivePuzzlesComplete;
			awards[3, 0] = Global.awardments.onehundredPuzzlesComplete;
			awards[4, 0] = Global.awardments.seventyFiveStarsEarned;
			awards[5, 0] = Global.awardments.oneHundredfiftyStarsEarned;
			awards[6, 0] = Global.awardments.twoHundredTwentyFiveStarsEarned;

			awards[0, 1] = Global.awardments.threeHundredStarsEarned;
			awards[1, 1] = Global.awardments.twothousandFivehundredBlocksRemoved;
			awards[2, 1] = Global.awardments.fiveThousandBlocksRemoved;
			awards[3, 1] = Global.awardments.seventhousandFiveHundredBlocksRemoved;
			awards[4, 1] = Global.awardments.tenThousandBlocksRemoved;
			awards[5, 1] = Global.awardments.firstThreeStars;
			awards[6, 1] = Global.awardments.tenSeconds;

			awards[0, 2] = Global.awardments.hitAllWrongBlocks;
			awards[1, 2] = Global.awardments.watchVid;
			awards[2, 2] = Global.awardments.newYears;
			awards[3, 2] = Global.awardments.Valenines;
			awards[4, 2] = Global.awardments.stPatricks;
			awards[5, 2] = Global.awardments.aprilFools;
			awards[6, 2] = Global.awardments.mothersDay;

			awards[0, 3] = Global.awardments.fathersDay;
			awards[1, 3] = Global.awardments.independenceDay;
			awards[2, 3] = Global.awardments.summer;
			awards[3, 3] = Global.awardments.laborDay;
			awards[4, 3] = Global.awardments.halloween;
			awards[5, 3] = Global.awardments.thanksgiving;
			awards[6, 3] = Global.awardments.christmas;

			currentSelection = new Vector2();

			//ready to go
			CurrentScreenState = ScreenState.Ready;
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			graphicsDevice.Clear(Color.Black);

			// BackToFront sorting draws lower layer depths on top: text at 0.19, icons at 0.29,
			// icon shadow at 0.291, panel at 0.3 and panel shadow at 0.31.
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

			backGround.Draw(spriteBatch);
			spriteBatch.Draw(screen, loc, null, Color.White, 0, new Vector2(screen.Width / 2, screen.Height / 2), 1, SpriteEffects.None, 0.3f);

			// The same panel in translucent black, offset 30 pixels down and right, behind it as a
			// drop shadow.
			spriteBatch.Draw(screen, loc + new Vector2(30), null, shadow, 0, new Vector2(screen.Width / 2, screen.Height / 2), 1, SpriteEffects.None, 0.31f);

			//description/name
			if (awards[(int)currentSelection.X, (int)currentSelection.Y].unlocked)
			{
				// Text x is awardsTopLeft.X minus origin.X, the left edge of an unscaled
				// first-column icon, so the text lines up with the grid.
				spriteBatch.DrawString(Global.Font_Buttons, awards[(int)currentSelection.X, (int)currentSelection.Y].title, new Vector2(awardsTopLeft.X - origin.X, 140), Color.Black, 0, Vector2.Zero, .6f, SpriteEffects.None, 0.19f);
				spriteBatch.DrawString(Global.Font_Buttons, "Unlocked: " + awards[(int)currentSelection.X, (int)currentSelection.Y].dateUnlocked.ToShortDateString(), new Vector2(awardsTopLeft.X - origin.X, 160), Color.Black, 0, Vector2.Zero, .6f, SpriteEffects.None, 0.19f);
				spriteBatch.DrawString(Global.Font_Buttons, awards[(int)currentSelection.X, (int)currentSelection.Y].desc, new Vector2(awardsTopLeft.X - origin.X, 180), Color.Black, 0, Vector2.Zero, .6f, SpriteEffects.None, 0.19f);
			}
			else
			{
				// Locked awardments show their title but a fixed hint in place of the date and
				// description.
				spriteBatch.DrawString(Global.Font_Buttons, awards[(int)currentSelection.X, (int)currentSelection.Y].title, new Vector2(awardsTopLeft.X - origin.X, 140), Color.Black, 0, Vector2.Zero, .6f, SpriteEffects.None, 0.19f);
				spriteBatch.DrawString(Global.Font_Buttons, "Keep playing to unlock this awardment.", new Vector2(awardsTopLeft.X - origin.X, 160), Color.Black, 0, Vector2.Zero, .6f, SpriteEffects.None, 0.19f);
			}

			//draw awardments
			for (int x = 0; x < 7; x++)
			{
				for (int y = 0; y < 4; y++)
				{
					float scale = 1;

					//draw shadow
					if (x == currentSelection.X && y == currentSelection.Y)
					{
						// The highlighted icon is enlarged and gets a shadow offset 7 pixels at
						// depth 0.291, just behind the icon.
						scale = 1.5f;
						spriteBatch.Draw(Global.awardmentImage, awardsTopLeft + new Vector2(x * spacing, y * spacing) + new Vector2(7), null, shadow, 0, origin, scale, SpriteEffects.None, 0.291f);
					}

					// Icon centres sit 100 pixels apart from awardsTopLeft; for example column 6,
					// row 3 is drawn at (930, 550). Locked icons are tinted grey.
					if (awards[x, y].unlocked)
						spriteBatch.Draw(Global.awardmentImage, awardsTopLeft + new Vector2(x * spacing, y * spacing), null, Color.White, 0, origin, scale, SpriteEffects.None, 0.29f);
					else
						spriteBatch.Draw(Global.awardmentImage, awardsTopLeft + new Vector2(x * spacing, y * spacing), null, new Color(150,150,150,255), 0, origin, scale, SpriteEffects.None, 0.29f);
				}
			}

			//draw buttons
			buttons.Draw(spriteBatch);

			spriteBatch.End();
		}

		/// <summary>
		/// Shares an awardment only when the gamer may communicate and is signed in; otherwise it
		/// shows a one-button warning box.
		/// </summary>
		private void Boast(string title, string body)
		{
			if (Global.controller.gamer.Privileges.AllowCommunication != GamerPrivilegeSetting.Blocked && Global.controller.gamer.IsSignedInToLive)
			{
				string msg = "I just unlocked the following Awardment in Picbox!\n\n" + title + " - " + body + "\n\n100 puzzles for only $1! Search for \"Picbox\" using Bing!";

				Picbox.WriteLine(msg.Length.ToString());

				// Keeps the first 200 characters, so a long title or body can cut off the end of
				// the message.
				if (msg.Length > 200) // keep the message within 200 characters
				{
					char[] msgArray = msg.ToCharArray();
					msg = ""; // Sets msg to empty, prepares new string
					for (int i = 0; i < 200; i++)
					{
						msg += msgArray[i];
					}
				}

				Picbox.WriteLine(msg.Length.ToString());

				Guide.ShowComposeMessage(Global.controller.getIndex(), msg, null);// throws up message
			}
			else
			{
				List<string> buttonUsers = new List<string>();
				buttonUsers.Add("OK");
				Guide.BeginShowMessageBox("Live Profile Required", "A Live enabled profile is required to use this feature.", buttonUsers, 0, MessageBoxIcon.Warning, null, null);
			}
		}

		/// <summary>
		/// only allows user to share if the awardment is unlocked
		/// </summary>
		private void updateButtonsText(Awardment a)
		{
			// Called after each highlight move, so the Boast label follows the newly selected
			// awardment.
			if (a.unlocked)
				buttons.updateButtons("", "Boast!", "Back");
			else
				buttons.updateButtons("", "", "Back");
		}

		public override void Update(GameTime gameTime)
		{
			// A profile change sends the player back to the title screen, unless a fade is already
			// running.
			if (Global.controller.profileChanged() && !Global.fade.isWorking())
				Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0", false), false);

			buttons.Update();

			// This is one else-if chain, so only one input is handled per frame: B beats A, and A
			// beats any move.
			if (Global.controller.B_Pressed())
			{
				pop.Play(0.5f, 0, 0);
				Global.fade.startFade(new TitleScreen(Content, graphicsDevice, "0", false), false);
			}
			else if (Global.controller.A_Pressed())
			{
				// A does nothing on a locked awardment, matching the hidden Boast label.
				if (awards[(int)currentSelection.X, (int)currentSelection.Y].unlocked)
				{
					pop.Play(0.5f, 0, 0);
					Boast(awards[(int)currentSelection.X, (int)currentSelection.Y].title, awards[(int)currentSelection.X, (int)currentSelection.Y].desc);
				}
			}
			//control highlighter
			else if (Global.controller.Menu_Down_Pressed(gameTime))
			{
				// The clamp stops at the edges instead of wrapping; moving down from row 3 stays
				// on row 3.
				currentSelection.Y = MathHelper.Clamp(currentSelection.Y + 1, 0, 3);
				updateButtonsText(awards[(int)currentSelection.X, (int)currentSelection.Y]);
				click.Play(0.25f, 0, 0);
			}
			else if (Global.controller.Menu_Up_Pressed(gameTime))
			{
				currentSelection.Y = MathHelper.Clamp(currentSelection.Y - 1, 0, 3);
				updateButtonsText(awards[(int)currentSelection.X, (int)currentSelection.Y]);
				click.Play(0.25f, 0, 0);
			}
			else if (Global.controller.Menu_Right_Pressed(gameTime))
			{
				// Columns are clamped to 0 to 6 in the same way, keeping the awards index in
				// range.
				currentSelection.X = MathHelper.Clamp(currentSelection.X + 1, 0, 6);
				updateButtonsText(awards[(int)currentSelection.X, (int)currentSelection.Y]);
				click.Play(0.25f, 0, 0);
			}
			else if (Global.controller.Menu_Left_Pressed(gameTime))
			{
				currentSelection.X = MathHelper.Clamp(currentSelection.X - 1, 0, 6);
				updateButtonsText(awards[(int)currentSelection.X, (int)currentSelection.Y]);
				click.Play(0.25f, 0, 0);
			}
			// Runs every frame, whatever input was handled above.
			backGround.Update();
		}
	}
}
