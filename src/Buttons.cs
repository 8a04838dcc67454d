/*
 * Draws a row of up to three controller-button prompts (X, A, B), each an icon with a text label,
 * and briefly flashes a prompt when its button is pressed. The outer class lays the prompts out
 * from a right-hand anchor toward the left, so each prompt's position depends on the width of the
 * one to its right. Update advances every prompt's flash animation and then starts at most one new
 * flash per frame. Draw simply asks each prompt to draw itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Picbox
{
    class Buttons
    {
        Button X;
        Button A;
        Button B;

        /// <summary>
        /// Buttons are placed right to left: B is anchored at farRight, and each following button
        /// is shifted left by the full width of the button just placed. For example, if B's icon is
        /// 40 px wide and its label measures 60 px, A's right edge lands 100 px left of farRight.
        /// </summary>
        public Buttons(string XLabel, string ALabel, string BLabel, Vector2 farRight)
        {
            B = new Button(BLabel, Global.Content.Load<Texture2D>(@"Images\Buttons\B"), farRight);
            farRight -= B.size;

            A = new Button(ALabel, Global.Content.Load<Texture2D>(@"Images\Buttons\A"), farRight);
            farRight -= A.size;

            X = new Button(XLabel, Global.Content.Load<Texture2D>(@"Images\Buttons\X"), farRight);
        }
        /// <summary>
        /// B must be updated first, because A's right edge is taken from B's new size, and X's from
        /// A's. An empty label gives a button zero size, so the next button moves into its place.
        /// </summary>
        public void updateButtons(string XLabel, string ALabel, string BLabel)
        {
            B.updateButton(BLabel);
            A.rightLoc = B.rightLoc - B.size;
            A.updateButton(ALabel);
            X.rightLoc = A.rightLoc - A.size;
            X.updateButton(XLabel);
        }
        public void Update()
        {
            A.Update();
            B.Update();
            X.Update();

            // The else-if chain means only one prompt can start flashing per frame, with A taking
            // priority over B, and B over X. Hidden prompts never flash.
            if (Global.controller.A_Pressed() && A.isShowing())
                A.flashButton();
            else if (Global.controller.B_Pressed() && B.isShowing())
                B.flashButton();
            else if (Global.controller.X_Pressed() && X.isShowing())
                X.flashButton();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            B.Draw(spriteBatch);
            A.Draw(spriteBatch);
            X.Draw(spriteBatch);
        }

        /// <summary>
        /// A single prompt. Its layout is computed in updateButton from the right edge, rightLoc,
        /// and is only cached; changing rightLoc has no effect until updateButton runs again.
        /// </summary>
        public class Button
        {
            Texture2D image;
            string label;

            public Vector2 size;
            Vector2 drawImageLoc;
            Vector2 drawStringLoc;
            public Vector2 rightLoc;
            Vector2 origin;

            bool show = true;

            bool flash = false;
            float flashSize = 1f;
            Color flashColor = Color.White;

            public Button(string labelIn, Texture2D imageIn, Vector2 rightLocIn)
            {
                label = labelIn;
                image = imageIn;
                rightLoc = rightLocIn;

                updateButton(labelIn);
            }

            public void updateButton(string labelIn)
            {
                label = labelIn;

                //If we are trying to write an empty string, then disable this button
                if (label.Length != 0)
                {
                    show = true;

                    Vector2 temp = Global.Font_Buttons.MeasureString(label);
                    // The width is the icon width plus the measured label width, so the icon sits
                    // to the left of the text. Y stays 0 because the row only ever shifts
                    // horizontally.
                    size = new Vector2(image.Width + temp.X, 0);

                    drawStringLoc = new Vector2(rightLoc.X - temp.X / 2, rightLoc.Y + temp.Y / 2);
                    drawImageLoc = new Vector2(rightLoc.X - size.X, rightLoc.Y);

                    origin = new Vector2(image.Width / 2, image.Height / 2);
                    // The icon is drawn with its centre as origin, so half the texture size is
                    // added to turn the top-left position into a centre position.
                    drawImageLoc += origin;
                }
                else
                {
                    // An empty label hides the button and zeroes its size, which takes it out of
                    // the row layout.
                    show = false;

                    drawStringLoc = new Vector2();
                    drawImageLoc = new Vector2();
                    size = new Vector2();
                }
            }

            public void Update()
            {
                if (flash)
                {
                    //Do the flashing magic
                    int speed = 20;

                    // Every channel starts at 255 and loses 20 per update, so alpha reaches 0 on
                    // the 13th update (255 − 260, clamped to 0). Meanwhile the overlay scale grows
                    // by 0.075 per update, reaching about 1.9 on the last frame it is drawn.
                    flashColor.A = (byte)MathHelper.Clamp(flashColor.A - speed, 0, 255);
                    flashColor.R = (byte)MathHelper.Clamp(flashColor.R - speed, 0, 255);
                    flashColor.G = (byte)MathHelper.Clamp(flashColor.G - speed, 0, 255);
                    flashColor.B = (byte)MathHelper.Clamp(flashColor.B - speed, 0, 255);

                    flashSize += 0.075f;

                    //Once our alpha becomes transparent again, reset colors
                    if (flashColor.A <= 0)
                    {
                        // Resetting to opaque white at scale 1 prepares the next flash to start
                        // from the same state.
                        flash = false;

                        flashColor.A = 255;
                        flashColor.R = 255;
                        flashColor.G = 255;
                        flashColor.B = 255;

                        flashSize = 1;
                    }
                }
            }

            /// <summary>
            /// Calling this during a running flash does not restart it; the animation just
            /// continues.
            /// </summary>
            public void flashButton()
            {
                flash = true;
            }
            public bool isShowing()
            {
                return show;
            }

            public void Draw(SpriteBatch spriteBatch)
            {
                if (show)
                {
                    Global.DrawText(spriteBatch, label, Color.White, Color.Black, 0.9f, 0, drawStringLoc, Global.Font_Buttons, 0.2f);
                    // When a flash is active, a second copy of the icon is drawn at the same
                    // centre, tinted with the fading colour and scaled up, at a slightly different
                    // layer depth from the base icon.
                    spriteBatch.Draw(image, drawImageLoc, null, Color.White, 0, origin, 1, SpriteEffects.None, 0.02f);

                    if (flash)
                        spriteBatch.Draw(image, drawImageLoc, null, flashColor, 0, origin, flashSize, SpriteEffects.None, 0.021f);
                }
            }
        }
    }
}
