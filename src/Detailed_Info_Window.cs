/*
 * Renders an information panel for one puzzle: a thumbnail of its solution grid, its name, a
 * three-star rating, the target time, the best time and the mistake count. When the puzzle has no
 * best result, the name, stars, best time and mistakes are replaced with placeholders, and the
 * thumbnail becomes a question mark unless debug mode is on. The thumbnail is drawn once into its
 * own render target by RenderMap, which Update triggers, so Update has to run before Draw can show
 * the grid. The window owns a private SpriteBatch for that off-screen pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Picbox
{
    public class Detailed_Info_Window
    {
        Texture2D background;
        PuzzleTemp temp;
        Vector2 loc;
        RenderTarget2D renderedMap;

        SpriteBatch spriteBatch;

        Texture2D star;
        Texture2D questionMark;

        Color shadow = new Color(0, 0, 0, 150);

        /// <summary>
        /// The number of pixels per grid cell in the off-screen thumbnail. A 15×15 puzzle gives a
        /// 300×300 target, which Draw then scales into a 130×130 rectangle.
        /// </summary>
        int squareSize = 20;
        /// <summary>
        /// Draw only shows the render target once this is true. It is set only by an Update call in
        /// which the puzzle has not changed.
        /// </summary>
        bool firstRender = false;

        public Detailed_Info_Window(PuzzleTemp tempIn, Vector2 locIn, Texture2D starIn)
        {
            star = starIn;
            temp = tempIn;
            loc = locIn;
            spriteBatch = new SpriteBatch(Global.GraphicsDevice);

            background = Global.Content.Load<Texture2D>(@"PuzzleSelect\infoScreen");
            renderedMap = new RenderTarget2D(Global.GraphicsDevice, squareSize * temp.gridSize, squareSize * temp.gridSize);
            questionMark = Global.Content.Load<Texture2D>(@"PuzzleSelect\questionMark");
        }

        /// <summary>
        /// Right-aligns text so that it ends at x = 485 from the window origin. Using the string's
        /// width as the origin works at scale 0.5 because the origin is given in unscaled text
        /// coordinates.
        /// </summary>
        private void DrawLine(SpriteBatch spriteBatch, string textToDraw, int YLoc)
        {
            Vector2 stringLength = Global.largeFont.MeasureString(textToDraw);
            spriteBatch.DrawString(Global.largeFont, textToDraw, loc + new Vector2(485, YLoc), Color.Black, 0, new Vector2(stringLength.X, 0), 0.5f, SpriteEffects.None, 0.8f);
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            //Draw the main background
            spriteBatch.Draw(background, loc, null, Color.LightSkyBlue, 0, Vector2.Zero, 1, SpriteEffects.None, 0.9f);

            //Draw the shadow
            spriteBatch.Draw(background, loc + new Vector2(30, 30), null, shadow, 0, Vector2.Zero, 1, SpriteEffects.None, 0.91f);

            // A null best means the puzzle has no best result yet, so the panel shows dashes,
            // black stars and either the question mark or, in debug mode, the real grid.
            if (temp.best != null)
            {
                //Draw the pic pattern after adjusting it to the render map
                if (firstRender)
                    spriteBatch.Draw(renderedMap, new Rectangle((int)loc.X + 30, (int)loc.Y + 20, 130, 130), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.8f);
                
                //Draw the left panel
                spriteBatch.DrawString(Global.largeFont, temp.gridName, loc + new Vector2(180, 25), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.8f);
                //Draw the puzzleStars
                for (int a = 0; a < 3; a++)
                {
                    // Stars with an index below the earned count are tinted white, and the rest
                    // black. With best.stars = 2, for example, the first two stars are white and
                    // the third is black.
                    if (temp.best != null && a < temp.best.stars)
                        spriteBatch.Draw(star, loc + new Vector2(180, 60) + new Vector2(star.Width * a, 0), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.8f);
                    else
                        spriteBatch.Draw(star, loc + new Vector2(180, 60) + new Vector2(star.Width * a, 0), null, Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, 0.8f);
                }
                //Draw the right panel
                DrawLine(spriteBatch, Picbox.formatTime(temp.targetTime), 185);
                // The best time is drawn 50 px below the target time. Mistakes follow: zero shows
                // "Flawless!", and other values are written as a tens part plus a units digit, so
                // 7 becomes "07" and 12 stays "12".
                DrawLine(spriteBatch, Picbox.formatTime(temp.best.getTime()), 235);
                //Draw mistakes
                if (temp.best.mistakes == 0)
                    DrawLine(spriteBatch, "Flawless!", 285);
                else
                    DrawLine(spriteBatch, (temp.best.mistakes / 10).ToString() + (temp.best.mistakes % 10).ToString(), 285);
            }
            else
            {
                //Draw the pic pattern after adjusting it to the render map (If debug is on, then draw the pic anyway)
                if (Global.DEBUG && firstRender)
                    spriteBatch.Draw(renderedMap, new Rectangle((int)loc.X + 30, (int)loc.Y + 20, 130, 130), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.8f);
                else
                    spriteBatch.Draw(questionMark, new Rectangle((int)loc.X + 30, (int)loc.Y + 20, 130, 130), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.8f);

                //Draw the left panel
                spriteBatch.DrawString(Global.largeFont, "----------", loc + new Vector2(180, 25), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.8f);
                //Draw the puzzleStars
                for (int a = 0; a < 3; a++)
                        spriteBatch.Draw(star, loc + new Vector2(180, 60) + new Vector2(star.Width * a, 0), null, Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, 0.8f);

                //Draw the right panel
                DrawLine(spriteBatch, Picbox.formatTime(temp.targetTime), 185);
                DrawLine(spriteBatch, "--:--", 235);
                DrawLine(spriteBatch, "--", 285);
            }
        }

        /// <summary>
        /// Switching puzzles re-renders the thumbnail right away. Otherwise the first Update for
        /// the current puzzle renders it and sets firstRender, so later calls do nothing until the
        /// puzzle changes.
        /// </summary>
        public void Update(PuzzleTemp tempIn)
        {
            if (temp != tempIn)
            {
                temp = tempIn;
                RenderMap();
            }
            else if (!firstRender)
            {
                RenderMap();
                firstRender = true;
            }
        }

        /// <summary>
        /// Draws one solid square per grid cell into a fresh render target: white for set cells,
        /// black for empty ones. It then switches drawing back to the back buffer.
        /// </summary>
        public void RenderMap()
        {
            // The old target is disposed before a new one is created, because the grid size can
            // differ between puzzles.
            renderedMap.Dispose();
            renderedMap = new RenderTarget2D(Global.GraphicsDevice, squareSize * temp.gridSize, squareSize * temp.gridSize);

            Global.GraphicsDevice.SetRenderTarget(renderedMap);
            Global.GraphicsDevice.Clear(Color.Transparent);

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            // The grid is indexed as [x, y], so x picks the column and y picks the row of each
            // square.
            for (int y = 0; y < temp.gridSize; y++)
                for (int x = 0; x < temp.gridSize; x++)
                    if (temp.grid[x, y])
                        spriteBatch.Draw(Global.pixel, new Rectangle(x * squareSize, y * squareSize, squareSize, squareSize), Color.White);
                    else
                        spriteBatch.Draw(Global.pixel, new Rectangle(x * squareSize, y * squareSize, squareSize, squareSize), Color.Black);

            spriteBatch.End();

            // Without resetting to null, every later draw would keep landing in the thumbnail
            // instead of on screen.
            Global.GraphicsDevice.SetRenderTarget(null);
        }
    }
}
