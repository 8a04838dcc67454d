/*
 * Lets the player pick a puzzle. It reads a title and puzzle count from a data file, loads or
 * creates the saved results stored under that title, and builds one PuzzleTemp per puzzle. A
 * scrolling list of at most numberToShow Basic_Info_Window rows shows a slice of the puzzles
 * starting at currentTopPuzzle. A Detailed_Info_Window follows the highlighted puzzle, and an
 * OverallStatsScreen shows stars earned out of three per puzzle. Each frame, Update turns
 * controller input into selection moves or a fade to another screen and forwards Update to the
 * helpers, and Draw layers everything through one depth-sorted sprite batch. LoadInThread creates
 * every helper, so it must run before Update or Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace Picbox
{
   public class PuzzleSelectScreen : Screen
    {

        /// <summary>
        /// First line of the data file; also the key the results are saved and loaded under, and
        /// the heading of the stats panel.
        /// </summary>
        string title;
        /// <summary>
        /// Second line of the data file; sizes the puzzles array and any newly created results
        /// collection.
        /// </summary>
        int noOfPuzzles;
        PuzzleTemp[] puzzles;
        Detailed_Info_Window diw;
        /// <summary>
        /// Visible rows of the list; row k shows puzzles[currentTopPuzzle + k], and the array
        /// length is the smaller of numberToShow and the puzzle count.
        /// </summary>
        Basic_Info_Window[] biw;
        OverallStatsScreen oss;

        Arrow upArrow;
        Arrow downArrow;

        Background backGround;

        SoundEffect click;
        SoundEffect pop;
        Buttons buttons;
        /// <summary>
        /// Index into puzzles of the highlighted puzzle; Update only moves it within 0 to
        /// puzzles.Length - 1.
        /// </summary>
        int currentSelection = 0;

        int numberToShow = 5;
        /// <summary>
        /// Index of the puzzle in the first visible row; Update keeps currentSelection between
        /// currentTopPuzzle and currentTopPuzzle + numberToShow - 1.
        /// </summary>
        int currentTopPuzzle = 0;

        public PuzzleSelectScreen(ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn)
            : base(contentIn, graphicsDeviceIn, locIn)
        {
            

        }
        public override void LoadInThread()
        {
            Global.loadSong("city-of-sun");

            // Only the first two lines are read; int.Parse throws if the second line is not an
            // integer.
            using (StreamReader reader = new StreamReader(TitleContainer.OpenStream(dataLoc)))
            {
                title = reader.ReadLine();
                noOfPuzzles = int.Parse(reader.ReadLine());
            }

            puzzles = new PuzzleTemp[noOfPuzzles];

            // If loading throws, a fresh collection is used but not saved here, because the null
            // checks below then do not match.
            try
            {
                Global.resultsDataCollection = (ResultsDataCollection)Global.Load(title, typeof(ResultsDataCollection));
            }
            catch(Exception)
            {
                Global.resultsDataCollection = new ResultsDataCollection(title, noOfPuzzles);
            }

            // A null load without an exception falls through to here: an old-format save is
            // converted and saved under title, with the fade's converting flag raised during the
            // work; otherwise an empty collection is created and saved.
            if (Global.resultsDataCollection == null && Global.OldSaveFileFound())
            {
                Global.fade.convertingSaveFile = true;
                Global.resultsDataCollection = new ResultsDataCollection(title, noOfPuzzles);
                Global.resultsDataCollection.loadOldData();
                Global.Save(title, Global.resultsDataCollection, typeof(ResultsDataCollection));
                Global.fade.convertingSaveFile = false;
            }
            else if (Global.resultsDataCollection == null)
            {
                Global.resultsDataCollection = new ResultsDataCollection(title, noOfPuzzles);
                Global.Save(title, Global.resultsDataCollection, typeof(ResultsDataCollection));
            }

            // Puzzle i reads from directoryLoc + i and takes results[i], so the results collection
            // needs at least noOfPuzzles entries or this throws.
            for (int i = 0; i < puzzles.Length; i++)
                puzzles[i] = new PuzzleTemp(directoryLoc + i, i,title,directoryLoc, Global.resultsDataCollection.results[i]);
               
            Texture2D infoIcon = Global.Content.Load<Texture2D>("Images\\star");
            // currentSelection is still 0 here, so the detail window starts on the first puzzle;
            // with zero puzzles this index throws.
            diw = new Detailed_Info_Window(puzzles[currentSelection], new Vector2(Picbox.BackBufferWidth / 2, Picbox.TileSafeZone.Top), infoIcon);

            backGround = new Background(Global.Content.Load<Texture2D>("PuzzleSelect\\backGround"));

            // With 12 puzzles this makes 5 rows; with 3 puzzles, 3 rows.
            if(puzzles.Length > numberToShow)
                biw = new Basic_Info_Window[numberToShow];
            else
                biw = new Basic_Info_Window[puzzles.Length];

            Texture2D miniBackground = Global.Content.Load<Texture2D>("PuzzleSelect\\miniInfoScreen");
            Vector2 biwLocIn = new Vector2(Picbox.TileSafeZone.Left, Picbox.TileSafeZone.Top + 2);
            
            // Rows stack 114 pixels apart below the safe-zone top, and at first show puzzles 0 to
            // biw.Length - 1.
            for (int i = 0; i < biw.Length; i++)
                biw[i] = new Basic_Info_Window(puzzles[i], biwLocIn + new Vector2(0, 114 * i), miniBackground, infoIcon);
          
            Texture2D overallStatsScreenIn = Global.Content.Load<Texture2D>("PuzzleSelect\\overallStatsScreen");
            // The panel's bottom edge sits on the safe-zone bottom. The star counts are passed
            // once here, so the panel keeps the totals it had when the screen loaded.
            oss = new OverallStatsScreen(overallStatsScreenIn, new Vector2(Picbox.BackBufferWidth / 2, Picbox.TileSafeZone.Bottom - overallStatsScreenIn.Height),
                getCurrentStars(), getTotalStars(), title, infoIcon);

            Texture2D arrowImgIn = Global.Content.Load<Texture2D>("PuzzleSelect\\arrow");
            upArrow = new Arrow(arrowImgIn, new Vector2(Picbox.TileSafeZone.Left, Picbox.TileSafeZone.Top), true);
            downArrow = new Arrow(arrowImgIn, new Vector2(Picbox.TileSafeZone.Left, Picbox.TileSafeZone.Bottom), false);

            click = Global.Content.Load<SoundEffect>("Sounds\\click");
            pop = Global.Content.Load<SoundEffect>("Sounds\\pop");

            buttons = new Buttons("Random", "Select", "Back", new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Bottom));
            Global.playSong();
            // Sets arrow visibility for the starting scroll position of 0, overriding each arrow's
            // constructor default.
            detectShowArrows();
            CurrentScreenState = ScreenState.Ready;
        }

        
        /// <summary>
        /// Adds best.stars for every puzzle with a best result; unplayed puzzles add nothing.
        /// </summary>
        private int getCurrentStars()
        {
            int ret = 0;
            for (int i = 0; i < puzzles.Length; i++)
                if (puzzles[i].best != null)
                    ret += puzzles[i].best.stars;
            return ret;
        }
        /// <summary>
        /// Three stars per puzzle, so the result is 3 * puzzles.Length; for example 12 puzzles give
        /// 36.
        /// </summary>
        private int getTotalStars()
        {
            int ret = 0;
            for (int i = 0; i < puzzles.Length; i++)
                ret += 3;
            return ret;
        }
        /// <summary>
        /// Up shows whenever the list is scrolled past the start; down shows while puzzles remain
        /// below the last row. Example: with 12 puzzles and top 7, 7 + 5 = 12 is not below 12, so
        /// down hides.
        /// </summary>
        public void detectShowArrows()
        {
            if (currentTopPuzzle != 0)
                upArrow.ShowArrow(true);
            else
                upArrow.ShowArrow(false);

            if (currentTopPuzzle + numberToShow < puzzles.Length)
                downArrow.ShowArrow(true);
            else
                downArrow.ShowArrow(false);
        }

        public override void Update(GameTime gameTime)
        {
            // The fade check stops a new fade to the title being started on every frame while one
            // is already running.
            if ((Global.controller.profileChanged() && !Global.fade.isWorking()))
                Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0", false), false);
            buttons.Update();
            // The else-if chain allows one action per frame. A plays the highlighted puzzle, X
            // plays a random index from 0 to Length - 1, and B returns to the title; only the two
            // game paths stop the song.
            if (Global.controller.A_Pressed())
            {
                pop.Play(0.5f, 0.0f, 0.0f);
                Global.stopSong();
                Global.fade.startFade(new GameScreen(Content, graphicsDevice, "", puzzles[currentSelection]), true);
            }
            else if (Global.controller.X_Pressed())
            {
                pop.Play(0.5f, 0.0f, 0.0f);
                Global.stopSong();
                Global.fade.startFade(new GameScreen(Content, graphicsDevice, "", puzzles[Global.rand.Next(puzzles.Length)]), true);
            }
            else if (Global.controller.B_Pressed())
            {
                pop.Play(0.5f, 0.0f, 0.0f);
                Global.fade.startFade(new TitleScreen(Content, graphicsDevice, "0", false), false);
            }
            else if (Global.controller.Menu_Up_Pressed(gameTime) && currentSelection > 0)
            {
                currentSelection--;
                // Scrolls up one row when the selection moves above the first visible row.
                if (currentSelection < currentTopPuzzle)
                    currentTopPuzzle--;
                detectShowArrows();
                click.Play(0.25f, 0.0f, 0.0f);
            }
            else if (Global.controller.Menu_Down_Pressed(gameTime) && currentSelection < puzzles.Length - 1)
            {
                currentSelection++;
                // Example: with top 0, moving the selection from 4 to 5 gives 5 >= 0 + 5, so top
                // becomes 1 and the rows show puzzles 1 to 5.
                if (currentSelection >= currentTopPuzzle + numberToShow)
                {
                    currentTopPuzzle++;
                }
                detectShowArrows();
                click.Play(0.25f, 0.0f, 0.0f);
            }
            // Rebinds each row to the puzzle at its visible position, so rows follow scrolling
            // without being rebuilt. The scroll rules keep currentTopPuzzle + biw.Length at or
            // below puzzles.Length, so i stays in range.
            for (int i = currentTopPuzzle; i < currentTopPuzzle + biw.Length; i++)
            {
                
                    biw[i - currentTopPuzzle].Update(puzzles[i]);
            }
            backGround.Update();
            upArrow.Update(gameTime);
            downArrow.Update(gameTime);
            oss.Update();
            diw.Update(puzzles[currentSelection]);
        }
        
        public override void Draw(SpriteBatch spriteBatch)
        {

            // With BackToFront sorting, layer depth rather than call order decides overlap:
            // background 0.95, shadows 0.91, panels 0.9 and 0.89, and text and stars 0.8 or lower
            // in front.
            graphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            backGround.Draw(spriteBatch);
            diw.Draw(spriteBatch);
            for(int i = 0; i < biw.Length ;i++)
                biw[i].Draw(spriteBatch, i + currentTopPuzzle == currentSelection);
            oss.Draw(spriteBatch);
            upArrow.Draw(spriteBatch);
            downArrow.Draw(spriteBatch);
            buttons.Draw(spriteBatch);
            spriteBatch.End();
        }
    }


   /// <summary>
   /// Bobbing scroll indicator that can be shown or hidden; the screen places one above the list
   /// and one below it.
   /// </summary>
   public class Arrow
   {
       Texture2D arrow;
       Vector2 loc;
       /// <summary>
       /// Vertical bob added to loc; Update moves it back and forth between -5 and 5.
       /// </summary>
       Vector2 offset;

       bool facingUp;
       bool showing = true;
       bool movingUp = true;

       Color shadow = new Color(0, 0, 0, 150);
       public Arrow(Texture2D arrowIn, Vector2 locIn, bool faceingUpIn)
       {
           arrow = arrowIn;
           loc = locIn;
           facingUp = faceingUpIn;
           offset = new Vector2();
           // The up arrow starts hidden and 5 pixels higher; the down arrow starts visible.
           if (facingUp)
           {
               showing = false;
               movingUp = true;
               loc.Y-=5;
           }
           else
           {
               showing = true;
               movingUp = false;
           }

       }
       public void Draw(SpriteBatch spriteBatch)
       {
           // The down arrow is drawn as is. The up arrow is flipped vertically with its origin at
           // its bottom edge, so the image extends upward from loc.
           if (!facingUp && showing)
               spriteBatch.Draw(arrow, loc + offset, null, Color.LightSkyBlue, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.89f);
           else if(showing)
               spriteBatch.Draw(arrow, loc + offset, null, Color.LightSkyBlue, 0, new Vector2(0, arrow.Height), 1.0f, SpriteEffects.FlipVertically, 0.89f);

           if(showing)
               spriteBatch.Draw(arrow, loc + offset + new Vector2(30f, 30f), null, shadow, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.91f);

       }

       public void ShowArrow(bool toShow)
       {
           showing = toShow;
       }
       /// <summary>
       /// Moves 0.5 per call regardless of gameTime, so one full cycle from -5 to 5 and back takes
       /// 40 calls.
       /// </summary>
       public void Update(GameTime gameTime)
       {
           if (movingUp)
           {
               offset.Y -= 0.5f;
               if (offset.Y <= -5f)
                   movingUp = false;
           }
           else
           {
               offset.Y += 0.5f;
               if (offset.Y >= 5f)
                   movingUp = true;
           }
       }
   }

   /// <summary>
   /// Panel showing the title, stars earned out of the total, a percentage, and a progress bar
   /// rendered once into a render target.
   /// </summary>
   public class OverallStatsScreen
   {
       Texture2D background;
       Texture2D star;
       Vector2 loc;

       /// <summary>
       /// Stored as floats so the percentage division is not integer division.
       /// </summary>
       float currentStars;
       float totalStars;
       int percent;

       string title;

       RenderTarget2D progressBar;
       Rectangle progressBarLoc;
       Rectangle progressBarBorder;

       Color shadow = new Color(0, 0, 0, 150);
       Vector2 offSet = new Vector2(0, -9);

       public OverallStatsScreen(Texture2D backgroundIn, Vector2 locIn, int currentStarsIn, int totalStarsIn, string titleIn, Texture2D starIn)
       {
           star = starIn;
           background = backgroundIn;
           loc = locIn;
           currentStars = currentStarsIn;
           totalStars = totalStarsIn;
           title = titleIn;
           // Example: 10 of 36 stars gives 27.77..., truncated to 27.
           percent = (int)((currentStars / totalStars) * 100);
           // The bar is 375 by 35 at (20, 145) from loc. The border copies it grown by 3 pixels on
           // each side and is drawn black just behind the bar, at 0.791 against 0.79, so it
           // appears as a frame.
           progressBarLoc = new Rectangle((int)loc.X + 20, (int)loc.Y + 145, 375, 35);
           progressBarBorder = progressBarLoc;
           progressBarBorder.Inflate(3, 3);
       }

       public void Draw(SpriteBatch spriteBatch)
       {
           // The panel and its shadow are shifted 9 pixels up by offSet, while the text positions
           // use loc without that shift.
           spriteBatch.Draw(background, loc + offSet, null, Color.LightSkyBlue, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.89f);
           spriteBatch.Draw(background, loc + offSet + new Vector2(30f, 30f), null, shadow, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.91f);
           spriteBatch.DrawString(Global.largeFont, title, loc + new Vector2(20,5), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.80f);
           spriteBatch.DrawString(Global.largeFont, "Overall Progress", loc + new Vector2(20, 45), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.80f);
           spriteBatch.DrawString(Global.largeFont, currentStars.ToString() + "/" + totalStars.ToString(), loc + new Vector2(25f + star.Width, 90f), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.80f);
           spriteBatch.Draw(star, loc + new Vector2(20, 80), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.8f);

           spriteBatch.DrawString(Global.largeFont, percent.ToString() + "%", new Vector2(progressBarLoc.Right + 10, progressBarLoc.Y), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.7f);
           // The bar only appears once Update has built the render target; before that only the
           // percentage is drawn.
           if (progressBar != null)
           {
               spriteBatch.Draw(progressBar, progressBarLoc, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0.79f);
               spriteBatch.Draw(Global.pixel, progressBarBorder, null, Color.Black, 0, Vector2.Zero, SpriteEffects.None, 0.791f);
           }
       }
       /// <summary>
       /// Builds the bar on the first Update and then reuses it, since percent never changes after
       /// construction.
       /// </summary>
       public void Update()
       {
           if (progressBar == null)
               drawProgressBar();
       }

       

       /// <summary>
       /// Paints a 300 by 1 strip in segments 3 pixels wide. Segments with index below percent are
       /// yellow and the rest dark, so 27% fills pixels 0 to 80. Draw then stretches the strip to
       /// the 375 by 35 bar.
       /// </summary>
       void drawProgressBar()
       {
           int height = 1;
           int width = 300;
           int stepSize = width/100;
           progressBar = new RenderTarget2D(Global.GraphicsDevice, width, height);
           // Draws into the new target with its own Begin and End on Global.spriteBatch, then
           // restores the back buffer by setting the target to null.
           Global.GraphicsDevice.SetRenderTarget(progressBar);
           Global.GraphicsDevice.Clear(Color.Transparent);
           Global.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
           for (int i = 0; i <= 100; i++)
           {
               if (percent > i)
                   Global.spriteBatch.Draw(Global.pixel, new Rectangle(i * stepSize, 0, stepSize, height), Color.Yellow);
               else
                   Global.spriteBatch.Draw(Global.pixel, new Rectangle(i * stepSize, 0, stepSize, height), Color.DarkSlateGray);
           }
           Global.spriteBatch.End();
           Global.GraphicsDevice.SetRenderTarget(null);
       }
   }

   /// <summary>
   /// Full-screen background of tiles 200 pixels square that drift diagonally and wrap around.
   /// </summary>
   public class Background
   {
       Texture2D texture;
       Vector2 offSet;
       Vector2 noOfImages;
       Color color;

       int boxSize = 200;
       public Background(Texture2D backgroundIn)
       {
           color = Color.LightBlue;
           texture = backgroundIn;
           offSet = new Vector2(-boxSize, -boxSize);
           // Example: a 1280 by 720 back buffer gives 6 by 3 tiles, plus 2 each way for 8 by 5.
           // The extra tiles cover the screen while the grid is shifted up to 200 pixels up and
           // left.
           noOfImages = new Vector2(Picbox.BackBufferWidth / boxSize, Picbox.BackBufferHeight / boxSize);
           noOfImages.X+=2;
           noOfImages.Y+=2;
       }
       public Background(Texture2D backgroundIn, Color colorIn)
       {
           color = colorIn;
           texture = backgroundIn;
           offSet = new Vector2(-boxSize, -boxSize);
           noOfImages = new Vector2(Picbox.BackBufferWidth / boxSize, Picbox.BackBufferHeight / boxSize);
           noOfImages.X += 2;
           noOfImages.Y += 2;
       }

       public void SetBackground(Texture2D t)
       {
           texture = t;
       }

       public void Draw(SpriteBatch spriteBatch)
       {
            for(int i = 0; i <noOfImages.Y;i++)
            {
                for(int j = 0; j < noOfImages.X;j++)
                    spriteBatch.Draw(texture, new Rectangle((int)offSet.X+boxSize*j, (int)offSet.Y+boxSize*i, boxSize, boxSize), null, color , 0, Vector2.Zero, SpriteEffects.None, 0.95f);
            }
       }
       /// <summary>
       /// The grid drifts 0.5 per call. After 400 calls offSet.X reaches 0 and both axes jump back
       /// by exactly one tile size.
       /// </summary>
       public void Update()
       {
           offSet.X += 0.5f;
           offSet.Y += 0.5f;
           if (offSet.X >= 0)
               offSet = new Vector2(-boxSize, -boxSize);
       }
   }


   /// <summary>
   /// One row of the puzzle list, showing a name or dashes and three star slots for the bound
   /// puzzle.
   /// </summary>
   public class Basic_Info_Window
   {
       Texture2D background;
       Texture2D star;
       PuzzleTemp temp;
       Vector2 loc;

       Vector2 starDrawLoc;

       Color shadow = new Color(0, 0, 0, 150);

       public Basic_Info_Window(PuzzleTemp tempIn, Vector2 locIn, Texture2D backgroundIn, Texture2D starIn)
       {
           star = starIn;
           temp = tempIn;
           loc = locIn;
           background = backgroundIn;
           // The stars' x is fixed from the screen centre, leaving room for three stars plus 20
           // pixels; their y follows the row.
           starDrawLoc = new Vector2(Picbox.BackBufferWidth / 2 - star.Width * 3 - 20, loc.Y + 23);
       }
       public void Draw(SpriteBatch spriteBatch, bool selection)
       {
           if (selection)
           {
               DrawBasic(spriteBatch, loc, true);

           }
           else
           {
               DrawBasic(spriteBatch, loc, false);
               
           }
       }
       /// <summary>
       /// A selected row is tinted and shifted 20 pixels left along with its stars. The loc
       /// parameter hides the field, so the shift does not persist between frames.
       /// </summary>
       private void DrawBasic(SpriteBatch spriteBatch, Vector2 loc, bool selected)
       {
           Color col = Color.White;
           Vector2 starLoc = starDrawLoc;
           if (selected)
           {
               col = Color.LightSkyBlue;
               loc = loc - new Vector2(20, 0);
               starLoc -= new Vector2(20, 0);
           }
           spriteBatch.Draw(background, loc, null, col, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.9f);
           spriteBatch.Draw(background, loc + new Vector2(30f, 30f), null, shadow, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.91f);

           // The name appears only once the puzzle has a best result, or in debug mode; otherwise
           // dashes are shown.
           if (temp.best != null || Global.DEBUG)
               spriteBatch.DrawString(Global.largeFont, temp.gridName, loc + new Vector2(20, 40), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.80f);
           else
               spriteBatch.DrawString(Global.largeFont, "----------", loc + new Vector2(20, 40), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.80f);
           // Three star slots: the first best.stars are drawn white and the rest black, so an
           // unplayed puzzle shows three black stars.
           for (int i = 0; i < 3; i++)
           {
               if (temp.best != null && i < temp.best.stars)
                   spriteBatch.Draw(star, starLoc + new Vector2(star.Width * i, 5), null, Color.White, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.8f);
               else
                   spriteBatch.Draw(star, starLoc + new Vector2(star.Width * i, 5), null, Color.Black, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.8f);
           }
       }
       /// <summary>
       /// Changes only which puzzle the row shows; its position stays fixed.
       /// </summary>
       public void Update(PuzzleTemp tempIn)
       {
           temp = tempIn;
       }
   }

}
