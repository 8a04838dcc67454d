/*
 * Screen for drawing a picture puzzle by hand. A square boolean grid of 5, 10, 15 or 20 cells per
 * side is edited with a brush cursor, and can be saved under a title typed on the on-screen
 * keyboard. The bumpers change the grid size, which rebuilds and clears the grid. The face buttons
 * set, clear or wipe cells, and moving the cursor while holding A or X paints as it goes. Saving
 * turns the grid into rows of 'o' and 'x' text and hands them to Global.savePuzzle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Picbox
{
    public class EditScreen : Screen
    {
        bool[,] grid;

        /// <summary>
        /// The selectable side lengths, indexed by currentGridSize. The index starts at 0, so the
        /// editor opens on a 5×5 grid.
        /// </summary>
        int[] gridSizes = { 5, 10, 15, 20 };
        int currentGridSize = 0;
        int currentSquareSize;

        Vector2 gridSizeInPixels;
        Vector2 drawLoc;
        Vector2 brushLoc;

        int lineWidth = 4;

        Texture2D brushImage;

        string title;

        public EditScreen(ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn)
            : base(contentIn, graphicsDeviceIn, locIn)
        {
        }

        /// <summary>
        /// Precondition: currentGridSize must already index the new size, because the square size
        /// and clearGrid read gridSizes[currentGridSize] rather than the size argument. Every
        /// caller passes gridSizes[currentGridSize], so the two agree.
        /// </summary>
        private void newGridSize(int size)
        {
            grid = new bool[size, size];
            clearGrid();
            
            // Cells are sized so that the whole grid fits the safe zone's height. For example, a
            // height of 600 with a 15-cell grid gives 40-pixel squares and a 600-pixel grid.
            currentSquareSize = Picbox.TileSafeZone.Height / gridSizes[currentGridSize];
            gridSizeInPixels = new Vector2(currentSquareSize * gridSizes[currentGridSize]);

            // Centres the grid on the back buffer.
            drawLoc = new Vector2(Picbox.BackBufferWidth / 2 - gridSizeInPixels.X / 2, Picbox.BackBufferHeight / 2 - gridSizeInPixels.Y / 2);

            brushLoc = Vector2.Zero;
        }

        public override void LoadInThread()
        {
            newGridSize(gridSizes[currentGridSize]);

            brushImage = Global.Content.Load<Texture2D>(@"Images\brush");

            brushLoc = new Vector2();

            CurrentScreenState = ScreenState.Ready;
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            graphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            //Draw the squares onto the thing
            for (int a = 0; a < gridSizes[currentGridSize]; a++)
                for (int b = 0; b < gridSizes[currentGridSize]; b++)
                {
                    // The grid is indexed [column, row]: a moves along X and b along Y. Filled
                    // cells are green and empty ones white.
                    Color squareColor = grid[a, b] ? Color.Green : Color.White;
                    spriteBatch.Draw(Global.pixel, new Rectangle((int)drawLoc.X + (currentSquareSize * a), (int)drawLoc.Y + (currentSquareSize * b), currentSquareSize, currentSquareSize), null, squareColor, 0, Vector2.Zero, SpriteEffects.None, 0.6f);
                }

            //Draw the black lines onto the question
            for (int a = 0; a < gridSizes[currentGridSize]; a++)
                if(a%5==0)
                    spriteBatch.Draw(Global.pixel, new Rectangle((int)drawLoc.X + (currentSquareSize * a) - lineWidth/2, (int)drawLoc.Y, lineWidth, (int)(gridSizeInPixels.Y)), null, Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.4f);
                else
                    spriteBatch.Draw(Global.pixel, new Rectangle((int)drawLoc.X + (currentSquareSize * a) - lineWidth/2, (int)drawLoc.Y, lineWidth, (int)(gridSizeInPixels.Y)), null, Color.DarkGray, 0, Vector2.Zero, SpriteEffects.None, 0.5f);
            
            // Horizontal dividers follow the same rule as the vertical ones. Every fifth line is
            // black at depth 0.4, and the others are dark gray at 0.5. Each line is shifted back
            // by half its width so that it is centred on the cell boundary.
            for (int a = 0; a < gridSizes[currentGridSize]; a++)
                if(a%5==0)
                    spriteBatch.Draw(Global.pixel, new Rectangle((int)drawLoc.X, (int)drawLoc.Y + (currentSquareSize * a) - lineWidth/2, (int)(gridSizeInPixels.X), lineWidth), null, Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.4f);
                else
                    spriteBatch.Draw(Global.pixel, new Rectangle((int)drawLoc.X, (int)drawLoc.Y + (currentSquareSize * a) - lineWidth/2, (int)(gridSizeInPixels.X), lineWidth), null, Color.DarkGray, 0, Vector2.Zero, SpriteEffects.None, 0.5f);

            //Draw the border thing
            spriteBatch.Draw(Global.pixel, new Rectangle((int)(drawLoc.X + gridSizeInPixels.X) - lineWidth/2, (int)drawLoc.Y, lineWidth, (int)(gridSizeInPixels.Y)), null, Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.4f);
            // The loops above stop one short of the far edges, so the right and bottom borders are
            // drawn separately here.
            spriteBatch.Draw(Global.pixel, new Rectangle((int)drawLoc.X, (int)(drawLoc.Y  + gridSizeInPixels.Y) - lineWidth/2, (int)(gridSizeInPixels.X), lineWidth), null, Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.4f);

            //Now finally Draw the brush on top of everything
            spriteBatch.Draw(brushImage, new Rectangle((int)(drawLoc.X + (currentSquareSize * brushLoc.X)), (int)(drawLoc.Y + (currentSquareSize * brushLoc.Y)), currentSquareSize, currentSquareSize), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.3f);

            // With BackToFront sorting, lower depths are drawn last: cells (0.6), then gray lines
            // (0.5), black lines (0.4), and the brush (0.3) on top.
            spriteBatch.End();
        }
        public override void Update(GameTime gameTime)
        {
            //Update the gridsize if you press the bumpers
            //If you press left
            if (Global.controller.LB_Pressed())
            {
                //make sure the level is not 0
                if (currentGridSize > 0)
                {
                    currentGridSize--;
                    // Changing size allocates a new grid, so the current drawing is discarded, and
                    // the brush returns to the top-left cell.
                    newGridSize(gridSizes[currentGridSize]);
                }
            }
            //If you press right
            else if (Global.controller.RB_Pressed())
            {
                //make sure the level is not max
                if (currentGridSize < gridSizes.Length - 1)
                {
                    currentGridSize++;
                    newGridSize(gridSizes[currentGridSize]);
                }
            }

            // A empties the cell under the brush, X fills it, and Y empties the whole grid. Start
            // opens the keyboard only if the Guide is not already showing, and Back fades to the
            // title screen without saving.
            if (Global.controller.A_Pressed())
                grid[(int)brushLoc.X, (int)brushLoc.Y] = false;
            else if (Global.controller.X_Pressed())
                grid[(int)brushLoc.X, (int)brushLoc.Y] = true;
            else if (Global.controller.Y_Pressed())
                clearGrid();
            else if (Global.controller.Start_Pressed() && !Guide.IsVisible)
            {
                object state = "GetText for Input PlayerOne";
                // The input is asynchronous: GetText runs once the player finishes typing, and
                // Update keeps running in the meantime.
                Guide.BeginShowKeyboardInput(Global.controller.getIndex(), "Enter Title", "Please enter a name for your puzzle", "", GetText, state);
            }
            else if (Global.controller.Back_Pressed())
                Global.fade.startFade(new TitleScreen(Content, graphicsDevice, "0", false), false);
            
            //This deals with pressing up on the keyboard
            if (Global.controller.Menu_Up_Pressed(gameTime))
            {
                // Each move steps the brush one cell and clamps it to the grid. If a held A or X
                // button is present, the cell just entered is emptied or filled. When the move is
                // clamped at an edge, the else-if chain skips painting.
                brushLoc.Y--;
                if (brushLoc.Y < 0)
                    brushLoc.Y = 0;
                else if (Global.controller.A_Held())
                    grid[(int)brushLoc.X, (int)brushLoc.Y] = false;
                else if (Global.controller.X_Held())
                    grid[(int)brushLoc.X, (int)brushLoc.Y] = true;
            }
            //this deals with pressing down on the keyboard
            else if (Global.controller.Menu_Down_Pressed(gameTime))
            {
                brushLoc.Y++;
                // Indices run from 0 to size − 1, so reaching the size value means the brush
                // stepped past the last cell and is pulled back.
                if (brushLoc.Y == gridSizes[currentGridSize])
                    brushLoc.Y = gridSizes[currentGridSize] - 1;
                else if (Global.controller.A_Held())
                    grid[(int)brushLoc.X, (int)brushLoc.Y] = false;
                else if (Global.controller.X_Held())
                    grid[(int)brushLoc.X, (int)brushLoc.Y] = true;
            }
            //This deals with pressing left on the keyboard
            else if (Global.controller.Menu_Left_Pressed(gameTime))
            {
                brushLoc.X--;
                if (brushLoc.X < 0)
                    brushLoc.X = 0;
                else if (Global.controller.A_Held())
                    grid[(int)brushLoc.X, (int)brushLoc.Y] = false;
                else if (Global.controller.X_Held())
                    grid[(int)brushLoc.X, (int)brushLoc.Y] = true;
            }
            //This deals with pressing right on the keyboard
            else if (Global.controller.Menu_Right_Pressed(gameTime))
            {
                brushLoc.X++;
                if (brushLoc.X == gridSizes[currentGridSize])
                    brushLoc.X = gridSizes[currentGridSize] - 1;
                else if (Global.controller.A_Held())
                    grid[(int)brushLoc.X, (int)brushLoc.Y] = false;
                else if (Global.controller.X_Held())
                    grid[(int)brushLoc.X, (int)brushLoc.Y] = true;
            }
        }
        /// <summary>
        /// The AsyncCallback passed to BeginShowKeyboardInput. It stores the typed title and saves
        /// only when the title is non-null and non-empty.
        /// </summary>
        private void GetText(IAsyncResult result)
        {
            title = Guide.EndShowKeyboardInput(result);

            //After getting the input, save a puzzle XML if the title written is not null, and is not 0 length long
            if (title != null && title.Length > 0)
            {
                savePuzzle();
            }
        }
        private void savePuzzle()
        {
            // Layout of the saved array: the title, the fixed text "Electronic", the side length,
            // and then one string per row. A 5×5 puzzle produces 8 entries.
            string[] question = new string[gridSizes[currentGridSize] + 3];
            question[0] = title;
            question[1] = "Electronic";
            question[2] = gridSizes[currentGridSize].ToString();

            // a is the row and b the column, read as grid[b, a] to match the [column, row] layout.
            // Each row string starts as null, and C# concatenation treats null as empty, so a row
            // whose first two cells are filled becomes "ooxxx".
            for (int a = 0; a < gridSizes[currentGridSize]; a++)
                for (int b = 0; b < gridSizes[currentGridSize]; b++)
                    if (grid[b, a])
                        question[a + 3] += "o";
                    else
                        question[a + 3] += "x";

            Global.savePuzzle(title, question);
        }
        /// <summary>
        /// Loops over the current size only, so it must run after grid has been allocated for
        /// gridSizes[currentGridSize].
        /// </summary>
        private void clearGrid()
        {
            for (int y = 0; y < gridSizes[currentGridSize]; y++)
                for (int x = 0; x < gridSizes[currentGridSize]; x++)
                    grid[y, x] = false;
        }
    }
}
