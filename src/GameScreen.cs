/*
 * Runs one round of a picture-logic puzzle. Each row and column shows the lengths of its runs of
 * picture squares, and the player clears every square that is not part of the picture. GameScreen
 * loads assets on a background thread, then each frame sends input either to the Grid or to the
 * PauseMenu and draws the background, HUD, the grid's rendered image and any queued messages. The
 * Grid owns the square array and moves through load-in, play, completion and results. It shares
 * that array with MarkForRemoval, HighlightBlocks, Counter and the HUD's MiniMap, which read or
 * change square state. Grid.renderImage must run each frame before Grid.Draw, because Draw only
 * copies the render target that renderImage fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using EasyStorage;

namespace Picbox
{
    /// <summary>
    /// Screen for one puzzle. All setup happens in LoadInThread rather than in the constructor.
    /// After that, Update and Draw run the round until a fade to another screen starts.
    /// </summary>
    public class GameScreen : Screen
    {
        /// <summary>
        /// Built in LoadInThread from the PuzzleTemp handed to the constructor; Update and Draw
        /// assume it exists.
        /// </summary>
        Grid grid;
        /// <summary>
        /// Static, so the latest GameScreen's HUD is the one every nested class sees. Grid's
        /// results code reads this field directly, not the HUD passed to its constructor.
        /// </summary>
        static HUD hud;
        /// <summary>
        /// Stays null until the first Draw in which the minimap reports its first render, so Draw
        /// and Update both test it before use.
        /// </summary>
        Background backGround;
        /// <summary>
        /// Kept so Restart Puzzle in the pause menu can build a fresh GameScreen for the same
        /// puzzle.
        /// </summary>
        PuzzleTemp puzzleTemp;
        Avatar avatar;
        PauseMenu pauseMenu;
        SoundEffect pop;
        /// <summary>
        /// While true, Update runs only the pause menu, so squares, messages and the HUD clock all
        /// freeze. PauseMenu also sets this field directly.
        /// </summary>
        bool pause = false;

        /// <summary>
        /// Only stores the puzzle description; every content load waits for LoadInThread.
        /// </summary>
        public GameScreen(ContentManager contentIn, GraphicsDevice graphicsDeviceIn, string locIn, PuzzleTemp puzzleTempIn)
            : base(contentIn, graphicsDeviceIn, locIn)
        {
            // Read again by the Grid constructor in LoadInThread and by the pause menu's restart
            // option.
            this.puzzleTemp = puzzleTempIn;
        }

        /// <summary>
        /// The order matters. The HUD must exist before the Grid, which is handed the HUD; the Grid
        /// must exist before setPlayArea and setMiniMap, which read its size and square array. The
        /// screen reports Ready only after the avatar has loaded and the next song has started.
        /// </summary>
        public override void LoadInThread()
        {
            // The avatar loads separately; the wait loop below holds the screen until it reports
            // loaded.
            avatar = new Avatar(Global.controller.gamer);
            pop = Content.Load<SoundEffect>("Sounds\\pop");
            // Both HUD textures go in up front; the HUD draws the large one while its full-HUD
            // flag is set and the small one otherwise.
            hud = new HUD(Content.Load<Texture2D>("Images\\HUD"), Content.Load<Texture2D>("Images\\HUDSmall"), avatar);
            // The location given here is replaced inside the Grid constructor once the clue sizes
            // are known.
            grid = new Grid(dataLoc, new Vector2(), pop, hud, graphicsDevice, this.puzzleTemp);
            // The HUD's width is taken off the right of the safe zone, and the grid image is
            // centred in what remains.
            grid.setPlayArea(hud.getArea().Width);

            // Hands the minimap the same Square array the grid uses, so later minimap renders show
            // live square state.
            hud.setMiniMap(grid);
            pauseMenu = new PauseMenu(this, pop);
            // Polls once a second until the avatar reports loaded. The screen is not marked Ready
            // before that, and there is no time limit on the wait.
            while (!avatar.avatarLoaded) { Thread.Sleep(1000); }
            //Play Song
            Global.currentSong++;
            // Cycles the track index through 0, 1, 2, 3 and back to 0. For example, 3 becomes 4,
            // which wraps to 0, and the track named "0" is loaded.
            if (Global.currentSong >= 4) Global.currentSong = 0;
            Global.loadSong(Global.currentSong.ToString());
            Global.playSong();
            //End Play Song
            this.CurrentScreenState = ScreenState.Ready;
        }

        /// <summary>
        /// Renders the grid's off-screen image first, because renderImage switches render targets
        /// and runs its own sprite batch. That must finish before the back-buffer batch below
        /// begins.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            grid.renderImage();
            // FirstMiniMapRender is true on only one call, so the Background is created once, from
            // the minimap's tiled background texture.
            if(hud.FirstMiniMapRender())
               backGround = new Background(hud.getBackground(), Global.getBackgroundColor());
            // Clearing after the render-target passes makes the back buffer start from black for
            // this frame's batch.
            graphicsDevice.Clear(Color.Black);
            // With BackToFront sorting, a lower layer depth draws in front. The grid image (0.9)
            // sits behind the HUD (0.5), the particles (0.4), the messages (0.3) and the pause
            // overlay (0.1 and 0.05).
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            if (backGround != null) backGround.Draw(spriteBatch);
            hud.Draw(spriteBatch);
            grid.Draw(spriteBatch);
            Global.messages.Draw(spriteBatch);
            // The pause menu is drawn inside the same batch, and its low layer depths put it over
            // everything else.
            if (pause) pauseMenu.Draw(spriteBatch);
            // The reminder sits at the bottom-left of the safe zone, at half scale, whenever
            // colourblind mode is on.
            if (Global.awardments.colorBlindMode) spriteBatch.DrawString(Global.Font_Buttons, "Colorblind Mode - Press 'Back' to Disable", new Vector2(Picbox.TileSafeZone.Left, Picbox.TileSafeZone.Bottom), Color.Black, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
            spriteBatch.End();
        }

        /// <summary>
        /// Resumes play and sets a 250 ms pauseTimer. The Grid ignores A presses until that timer
        /// runs out, so the press that picked Continue does not also start a removal.
        /// </summary>
        public void Unpause()
        {
            pause = false;
            grid.pauseTimer = new TimeSpan(0, 0, 0, 0, 250);
        }

        /// <summary>
        /// Back toggles colourblind mode in every state, even while paused. A profile change fades
        /// to the title screen unless a fade is already running.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (Global.controller.Back_Pressed()) Global.awardments.colorBlindMode = !Global.awardments.colorBlindMode;
            if (Global.controller.profileChanged() && !Global.fade.isWorking()) Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0", false), false);
            // Start can toggle pause only while the grid is Running, so the game cannot pause
            // during load-in or on the results panel.
            if (Global.controller.Start_Pressed() && grid.currentGridState == Grid.GridState.Running)
            {
                pause = !pause;
                // The pop plays at half volume with no pitch shift or pan as pause feedback.
                pop.Play(0.5f, 0, 0);
            }
            // A lost controller pauses a running game. The game is not unpaused when the
            // controller comes back.
            if (!Global.controller.isConnected() && !pause && grid.currentGridState == Grid.GridState.Running) pause = true;
            if (!pause)
            {
                // The grid updates first, so a state change it makes this frame is visible to the
                // start/stop decision below.
                grid.Update(gameTime);
                Global.messages.Update(gameTime);
                // The HUD adds time before start or stop is applied. The clock therefore counts
                // frames in which the grid was Running at the end of the previous update, and it
                // stops one frame after completion.
                hud.Update(gameTime);   
                if (grid.currentGridState == Grid.GridState.Running)
                {
                    hud.start();
                }
                else
                {
                    hud.stop();
                }
                // The background animates only while unpaused.
                if (backGround != null) backGround.Update();
            }
            else
            {
                // Only the pause menu gets time while paused; the grid's squares and the message
                // animations stand still.
                pauseMenu.Update(gameTime);
            }
        }        

        /// <summary>
        /// Keeps two render targets built from the shared square array. The map uses one 20-pixel
        /// cell per square: black for a removed non-picture square, white for all others. The
        /// background is twice the map's size and holds four copies in a 2×2 checkerboard of normal
        /// and inverted light-gray patterns. For a 10×10 grid the map is 200×200 and the background
        /// 400×400.
        /// </summary>
        class MiniMap
        {
            /// <summary>
            /// The same array object the Grid owns, so a render always reflects the current square
            /// state.
            /// </summary>
            private Square[,] grid;
            private RenderTarget2D renderedMap;
            private GraphicsDevice GraphicsDevice;
            private SpriteBatch spriteBatch;
            private RenderTarget2D renderedBackground;

            private int gridSize;
            /// <summary>
            /// Fixed cell size that sets both target sizes in the constructor.
            /// </summary>
            private int squareSize = 20;
            /// <summary>
            /// Lets firstRender report true exactly once.
            /// </summary>
            private bool hasBeenRendered = false;

            public MiniMap(Square[,] gridIn, int gridSizeIn, GraphicsDevice GraphicsDeviceIn)
            {
                this.grid = gridIn;
                this.gridSize = gridSizeIn;
                this.GraphicsDevice = GraphicsDeviceIn;
                this.spriteBatch = new SpriteBatch(GraphicsDeviceIn);
                // The map is square: gridSize cells of 20 pixels on each side.
                this.renderedMap = new RenderTarget2D(this.GraphicsDevice, this.squareSize * gridSize, this.squareSize * gridSize);
                // Twice as wide and tall as the map, so four map-sized tiles fit.
                this.renderedBackground = new RenderTarget2D(GraphicsDevice, renderedMap.Width*2, renderedMap.Height*2);
            }

            /// <summary>
            /// Draws the map, restores the back buffer, then rebuilds the background. The two
            /// targets are therefore always from the same square state. The HUD calls this after
            /// every square removal that was not a mistake.
            /// </summary>
            public void RenderMap()
            {
                // After this call, draws go into the map texture until the render target is reset
                // to null below.
                this.GraphicsDevice.SetRenderTarget(this.renderedMap);
                this.GraphicsDevice.Clear(Color.Transparent);
                this.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        // A cell is black only when its square was removed and is not part of the
                        // picture. As play goes on, the picture stays white on a growing black
                        // field.
                        if (grid[i, j].isRemoved() && !grid[i, j].isPartOfImage())
                        {
                            this.spriteBatch.Draw(Global.pixel, new Rectangle(i * this.squareSize, j * this.squareSize, this.squareSize, this.squareSize), Color.Black);
                        }
                        else
                        {
                            this.spriteBatch.Draw(Global.pixel, new Rectangle(i * this.squareSize, j * this.squareSize, this.squareSize, this.squareSize), Color.White);
                        }
                    }
                }
                this.spriteBatch.End();
                // Restoring the back buffer before RenderBackground lets that method set its own
                // target cleanly.
                this.GraphicsDevice.SetRenderTarget(null);
                this.RenderBackground();
            }

            /// <summary>
            /// Tiles the background 2×2. The top-left and bottom-right tiles use the normal
            /// pattern; the other two use the inverted one, which gives a checkerboard.
            /// </summary>
            public void RenderBackground()
            {
               GraphicsDevice.SetRenderTarget(renderedBackground);
                GraphicsDevice.Clear(Color.Transparent);
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                // Normal tile: cleared cells white, all other cells light gray.
                DrawPartOfBackground(spriteBatch, Vector2.Zero, false);
                // Inverted tile: cleared cells light gray, all other cells white.
                DrawPartOfBackground(spriteBatch, new Vector2(renderedBackground.Width / 2, 0), true);
                DrawPartOfBackground(spriteBatch, new Vector2(0, renderedBackground.Height / 2), true);
                DrawPartOfBackground(spriteBatch, new Vector2(renderedBackground.Width / 2, renderedBackground.Height / 2), false);
                spriteBatch.End();
                GraphicsDevice.SetRenderTarget(null);
            }

            public RenderTarget2D getBackground()
            {
                return renderedBackground;
            }

            /// <summary>
            /// Draws one map-sized tile at loc. The dark flag swaps which of white and light gray
            /// marks a cleared cell; cell positions are offset by loc.
            /// </summary>
            private void DrawPartOfBackground(SpriteBatch spriteBatch, Vector2 loc, bool dark)
            {
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        // Both branches test the same cleared condition; only the colour pair
                        // differs.
                        if (dark)
                        {
                            if (grid[i, j].isRemoved() && !grid[i, j].isPartOfImage())
                            {
                                this.spriteBatch.Draw(Global.pixel, new Rectangle((int)loc.X + i * this.squareSize, (int)loc.Y + j * this.squareSize, this.squareSize, this.squareSize), Color.LightGray);
                            }
                            else
                            {
                                this.spriteBatch.Draw(Global.pixel, new Rectangle((int)loc.X + i * this.squareSize, (int)loc.Y + j * this.squareSize, this.squareSize, this.squareSize), Color.White);
                            }
                        }
                        else
                        {
                            if (grid[i, j].isRemoved() && !grid[i, j].isPartOfImage())
                            {
                                this.spriteBatch.Draw(Global.pixel, new Rectangle((int)loc.X + i * this.squareSize, (int)loc.Y + j * this.squareSize, this.squareSize, this.squareSize), Color.White);
                            }
                            else
                            {
                                this.spriteBatch.Draw(Global.pixel, new Rectangle((int)loc.X + i * this.squareSize, (int)loc.Y + j * this.squareSize, this.squareSize, this.squareSize), Color.LightGray);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The first call renders both targets and returns true. Every later call returns false
            /// without drawing, and GameScreen.Draw relies on that to build its Background once.
            /// </summary>
            public bool firstRender()
            {

                if (!hasBeenRendered)
                {
                    RenderMap();
                    hasBeenRendered = true;
                    return true;
                }
                else return false;
            }

            /// <summary>
            /// Also used by the results panel as the picture thumbnail.
            /// </summary>
            public RenderTarget2D getMap()
            {
                return this.renderedMap;
            }
        }
        
        /// <summary>
        /// Owns the puzzle's squares, the row and column clue strings, and a render target showing
        /// squares, clues and grid lines in target-local coordinates. That target is drawn scaled
        /// and centred in the play area. Update moves through LoadingGrid, loadingNumbers, Ready,
        /// Running, Complete and ShowResults, in that order.
        /// </summary>
        class Grid
        {
            #region Variables
            /// <summary>
            /// Update moves through these states in declaration order as far as ShowResults; the
            /// last value is never assigned in this file.
            /// </summary>
            public enum GridState { LoadingGrid, loadingNumbers, Ready, Running, Complete, ShowResults, ReturnToPuzzleSelect }
            /// <summary>
            /// Set by the A, B or X press on the results panel. It is acted on once the message
            /// queue has emptied.
            /// </summary>
            private enum NextAction { None, Replay, NextPuzzle, Menu }
            /// <summary>
            /// While None, an empty message queue in ShowResults starts no transition.
            /// </summary>
            private NextAction nextAction = NextAction.None;

            /// <summary>
            /// Read by GameScreen to allow pausing and to start or stop the HUD clock.
            /// </summary>
            public GridState currentGridState = GridState.LoadingGrid;
            
            private Texture2D numbersRowBackground;
            private Texture2D numbersColumnBackground;

            private MarkForRemoval markForRemoval;
            private HighlightBlocks highlightBlocks;
            private Counter counter;
            private Background backGround;
            
            private Rectangle displayedPlayArea;
            /// <summary>
            /// Counts down once per 80 ms pulse after completion. Fifty pulses give about four
            /// seconds before the results panel opens.
            /// </summary>
            private int totalPulsates = 50;
            /// <summary>
            /// Scale at which the render target is drawn on screen. The constructor lowers it until
            /// the target's height fits the safe zone.
            /// </summary>
            private float scale = 1f;
            /// <summary>
            /// Start value only; setPlayArea replaces it with the centre of the area left of the
            /// HUD, and Draw centres the image there.
            /// </summary>
            private Vector2 finalImageLoc = new Vector2(Picbox.TileSafeZone.X, Picbox.TileSafeZone.Y);
            private float minScale;
            private GraphicsDevice GraphicsDevice;
            private SpriteBatch spriteBatch;
            private RenderTarget2D finalImage;
            private SoundEffect pop;
            private bool ready = false;
            /// <summary>
            /// Width in pixels reserved to the left of the grid for row clues.
            /// </summary>
            private int rowNumberWidth = 0;
            /// <summary>
            /// Height in pixels reserved above the grid for stacked column clues.
            /// </summary>
            private int columnNumberHeight = 0;
            /// <summary>
            /// How many rows and columns currently show clues. It rises by one every 60 ms during
            /// loadingNumbers and equals gridSize from then on.
            /// </summary>
            private int showNumbersUpTo = 0;
            /// <summary>
            /// Integer maths: 10 squares give 10/5*2 = 4 pixels, 15 give 6, and anything under 5
            /// gives 0.
            /// </summary>
            int lineThickness;
            /// <summary>
            /// Shared with every Square so that exploding and pulsing squares can spawn particles.
            /// </summary>
            private DiscardedSquareManager discardedSquareManager;
            /// <summary>
            /// Indexed [column, row], i.e. [x, y].
            /// </summary>
            private Square[,] grid;
            /// <summary>
            /// One dotted string per row, such as "2.1.3".
            /// </summary>
            private string[] rowNumbers;
            /// <summary>
            /// One list per column; each run length is a separate string so the clues can be
            /// stacked vertically.
            /// </summary>
            private List<string>[] columnNumbers;
            /// <summary>
            /// Starts at zero, so the first completion pulse fires on the first Complete frame.
            /// </summary>
            public TimeSpan timeBetweenPulsate = new TimeSpan();
            /// <summary>
            /// Set once results have been written. It gates the results buttons and the Next, Back
            /// and Retry inputs.
            /// </summary>
            private bool saved = false;
            /// <summary>
            /// Colour of the highlighted strip behind the clues of the cursor's row and column.
            /// </summary>
            private Color guideColor = Color.White;
            /// <summary>
            /// Makes the first-completion bookkeeping in ShowResults run only once.
            /// </summary>
            private bool updatedAwardmentStats = false;
            /// <summary>
            /// Set to 250 ms by GameScreen.Unpause; A presses are ignored until it drops to zero.
            /// </summary>
            public TimeSpan pauseTimer = new TimeSpan();
            //Open Variables
            public int gridSize;
            public string gridName;
            public string gridTheme;
            private Texture2D squareImage;
            /// <summary>
            /// Screen-space position of square (0,0)'s centre. Recomputed in the constructor so the
            /// squares sit below and right of the clue margins.
            /// </summary>
            private Vector2 locToDraw;
            /// <summary>
            /// Countdown to the next event. It is shared by square start-ups in LoadingGrid and
            /// clue reveals in loadingNumbers.
            /// </summary>
            private TimeSpan timeTillNextStart;
            /// <summary>
            /// Gap between square start-ups: one second spread over all squares.
            /// </summary>
            private TimeSpan timeBetweenStarts;
            /// <summary>
            /// Always exists once the constructor finishes; renderImage reads its selection every
            /// frame, in every state.
            /// </summary>
            private Cursor cursor;
            /// <summary>
            /// Pixel rectangle of the squares in render-target coordinates, with its top-left at
            /// square (0,0)'s centre. Cursor clamps its movement to it.
            /// </summary>
            public Rectangle playArea;
            /// <summary>
            /// Beating this time earns a star.
            /// </summary>
            private TimeSpan targetTime;
            /// <summary>
            /// Between 1 and 3. It is computed once, when results are saved.
            /// </summary>
            private int starsEarned = 0;
            PuzzleTemp puzzleTemp;
            private Buttons buttons;
            private SoundEffect clapping;
            #endregion Variables

            #region Set/Get Functions
            public Square[,] getGrid() { return grid; }
            #endregion Set/Get Functions

            #region Functions
            /// <summary>
            /// Loads sounds and textures, builds squares from the puzzle's bool layout, works out
            /// the clue strings and their pixel sizes, and positions the grid past those margins.
            /// It then sizes the render target and on-screen scale and sets up the start-up stagger
            /// and the input helpers. Positions must be final before the cursor and playArea are
            /// created, because both copy square (0,0)'s location.
            /// </summary>
            public Grid(string gridToLoad, Vector2 locToDrawIn, SoundEffect popIn, HUD hudIn, GraphicsDevice GraphicsDeviceIn, PuzzleTemp puzzleTempIn)
            {
                this.puzzleTemp = puzzleTempIn;
                    // Loaded here and handed to every Square, so each square plays the same sound
                    // instances.
                    SoundEffect flip = Global.Content.Load<SoundEffect>("Sounds\\flip");
                    SoundEffect error = Global.Content.Load<SoundEffect>("Sounds\\error");
                    SoundEffect click = Global.Content.Load<SoundEffect>("Sounds\\click");
                    SoundEffect drip = Global.Content.Load<SoundEffect>("Sounds\\drip");
                    Texture2D cross = Global.Content.Load<Texture2D>("Images\\cross");
                    Texture2D crackedSquare = Global.Content.Load<Texture2D>("Images\\crackedSquare");
                    this.clapping = Global.Content.Load<SoundEffect>("Sounds\\clapping");
                    this.discardedSquareManager = new DiscardedSquareManager();
                    // Labels and bottom-right anchor for the results buttons, which Draw shows
                    // once results are saved.
                    buttons = new Buttons("Retry", "Next", "Back", new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Bottom));
                    this.pop = popIn;
                    this.locToDraw = locToDrawIn;

                    this.numbersRowBackground = Global.Content.Load<Texture2D>("Images\\numberBackground");
                    this.numbersColumnBackground = Global.Content.Load<Texture2D>("Images\\numberBackgroundUp");
                    this.squareImage = Global.Content.Load<Texture2D>("Images\\PictureSquare");
                    //LoadData
                    this.gridName = puzzleTemp.gridName;
                    this.gridTheme = puzzleTemp.gridTheme;
                    this.gridSize = puzzleTemp.gridSize;
                    targetTime = puzzleTemp.targetTime;

                    // Square grid: the same gridSize is used for width and height throughout.
                    this.grid = new Square[this.gridSize, this.gridSize];
                    // Create and populate row/column lists.
                    this.rowNumbers = new string[this.gridSize];
                    // Each column gets its own list; getColumnNumber replaces these below.
                    this.columnNumbers = new List<string>[this.gridSize];
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        this.columnNumbers[i] = new List<string>();
                    }

                    // Create and populate grid.
                    for (int j = 0; j < this.gridSize; j++)
                    {
                        for (int i = 0; i < this.gridSize; i++)
                        {
                                // The first positions ignore the clue margins; AdjustGridPos moves
                                // every square once those margins are known.
                                grid[i, j] = new Square(
                                    squareImage, 
                                    cross, 
                                    crackedSquare, 
                                    locToDraw + new Vector2(squareImage.Width * i, squareImage.Height * j), 
                                    puzzleTemp.grid[i,j], 
                                    flip, 
                                    error, 
                                    pop, 
                                    discardedSquareManager, 
                                    new Vector2(i, j));
                        }
                    }
                    // The grid is square, so one index serves as the row number for row clues and
                    // as the column number for column clues.
                    for (int j = 0; j < this.gridSize; j++)
                    {
                        // Row numbers
                        this.rowNumbers[j] = this.getRowNumber(j);
                        // Row and column clues are built only after every square exists, because
                        // they read isPartOfImage across the grid.
                        this.columnNumbers[j] = this.getColumnNumber(j);
                        // Row clues are measured in the large comic font, which renderImage also
                        // uses to draw them.
                        Vector2 sizeOfString = Global.Font_Comic60.MeasureString(this.rowNumbers[j]);
                        // rowNumberWidth only grows to the widest row clue measured so far.
                        if (sizeOfString.X > this.rowNumberWidth)
                            this.rowNumberWidth = (int)sizeOfString.X;
                        // Adds two pixels on every pass, so the margin also grows with the number
                        // of rows measured after the widest one.
                        this.rowNumberWidth += 2;

                        // Adds up the stacked height of this column's clue lines.
                        int temp = 0;
                        foreach (string s in this.columnNumbers[j])
                        {
                            sizeOfString = Global.Font_Numbers.MeasureString(s);
                            // Each line counts its font height minus 20, because renderImage
                            // overlaps stacked lines by 20 pixels. Measuring this way matches the
                            // space they take when drawn.
                            temp += (int)(sizeOfString.Y - 20);
                        }
                        // Keeps the tallest column stack.
                        if (temp > this.columnNumberHeight)
                            this.columnNumberHeight = temp;
                    }
                    // Five pixels of extra room above the grid.
                    this.columnNumberHeight += 5;
                    // Squares are drawn about their centres, so the first centre is half a square
                    // further in than the clue margins.
                    this.locToDraw = new Vector2(this.rowNumberWidth, this.columnNumberHeight) + new Vector2(this.squareImage.Width / 2);

                    this.GraphicsDevice = GraphicsDeviceIn;
                    this.spriteBatch = new SpriteBatch(GraphicsDeviceIn);
                    // This first target size is used only to work out the scale; the target is
                    // rebuilt below.
                    this.finalImage = new RenderTarget2D(this.GraphicsDevice, this.rowNumberWidth + this.squareImage.Width * this.gridSize, this.columnNumberHeight + this.squareImage.Height * this.gridSize);
                    // Moves every square to its final position, which also updates its hit
                    // rectangle.
                    this.AdjustGridPos();
                    // Uses square (0,0)'s final centre, so the area is in render-target
                    // coordinates and offset by half a square.
                    this.playArea = new Rectangle((int)this.grid[0, 0].getLoc().X, (int)this.grid[0, 0].getLoc().Y, squareImage.Width * gridSize, squareImage.Height * gridSize);

                    // The cursor starts on square (0,0).
                    this.cursor = new Cursor(new Vector2(this.grid[0, 0].getLoc().X, this.grid[0, 0].getLoc().Y), this);

                    // Lowers the scale in steps of 0.01 until the target's height fits the safe
                    // zone. A target 800 pixels high in a 648-pixel zone stops at about 0.81.
                    while (finalImage.Height * scale > Picbox.TileSafeZone.Height)
                    {
                        scale -= 0.01f;
                    }
                    // Recorded here for reference; nothing else in this file reads it.
                    this.minScale = scale;
                    // Replaced again by setPlayArea once the HUD width is known.
                    this.displayedPlayArea = new Rectangle((int)this.finalImageLoc.X, (int)this.finalImageLoc.Y, (int)(finalImage.Width * scale), (int)(finalImage.Height * scale));

                    // Add extra bit onto image after having worked out cursor.
                    this.finalImage = new RenderTarget2D(this.GraphicsDevice, this.rowNumberWidth + this.squareImage.Width * (this.gridSize + 1), this.columnNumberHeight + this.squareImage.Height * (this.gridSize + 1));
                // Total number of squares to animate in.
                int size = this.gridSize * this.gridSize;

                //Loading start time code
                float totalLoadTime = 1f;

                // Spreads one second over all squares. A 10×10 grid gives 1000/100 = 10 ms; a
                // 20×20 grid gives 2.5, which truncates to 2 ms.
                int totalMilliseconds = (int)((totalLoadTime / size) * 1000);

                // Below 3 ms, Update starts two squares per tick.
                this.timeBetweenStarts = new TimeSpan(0, 0, 0, 0, totalMilliseconds);
                this.timeTillNextStart = this.timeBetweenStarts;
                TimeSpan calculatedLoadTime = new TimeSpan();
                // Only used for the log line below.
                for (int i = 0; i < size; i++) calculatedLoadTime += this.timeBetweenStarts;
                Picbox.WriteLine("Time between starts: " + this.timeBetweenStarts + "\nTotal load time: " + calculatedLoadTime.Seconds + " Seconds, " + calculatedLoadTime.Milliseconds + " miliseconds");

                // The removal queue uses the HUD to add time penalties, refresh the minimap and
                // change the avatar's mood.
                this.markForRemoval = new MarkForRemoval(hudIn, this.grid, this.gridSize, click, drip);
                this.highlightBlocks = new HighlightBlocks(this.grid, this.gridSize, drip);
                this.counter = new Counter(this.grid, this.gridSize, click);
                // Divides before multiplying; see the worked values on the field.
                this.lineThickness = gridSize / 5 * 2;
            }
            
            /// <summary>
            /// Places square (i, j) at locToDraw plus i and j square widths. Each square's hit
            /// rectangle moves with it.
            /// </summary>
            private void AdjustGridPos()
            {
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        grid[i, j].setLoc(locToDraw + new Vector2(squareImage.Width * i, squareImage.Height * j));
                    }
                }
            }

            /// <summary>
            /// Builds the content path of the theme background.
            /// </summary>
            public string getTheme()
            {
                return "Images\\Backgrounds\\" + gridTheme;
            }

            /// <summary>
            /// Scans a row left to right and counts runs of picture squares. A row of picture,
            /// picture, gap, picture, gap, three pictures gives runs 2, 1, 3 and returns "2.1.3". A
            /// row with no picture squares returns "0".
            /// </summary>
            private string getRowNumber(int rowNumber)
            {
                List<int> toReturn = new List<int>();
                int currentHoldingNumbers = 0;
                for (int i = 0; i < gridSize; i++)
                {
                        if (grid[i, rowNumber].isPartOfImage())
                        {
                            currentHoldingNumbers++;
                        }
                        else if (currentHoldingNumbers > 0)
                        {
                            // A gap ends the current run; gaps with no run before them add
                            // nothing.
                            toReturn.Add(currentHoldingNumbers);
                            currentHoldingNumbers = 0;
                        }
                }

                // Records a run that reaches the last column.
                if (currentHoldingNumbers != 0) toReturn.Add(currentHoldingNumbers);

                if (toReturn.Count == 0)
                {
                    return "0";
                }
                else
                {
                    string toReturnString = "";
                    for (int i = 0; i < toReturn.Count; i++)
                    {
                        toReturnString += toReturn[i];
                        if (i != toReturn.Count - 1) toReturnString += ".";
                    }

                    return toReturnString;
                }
            }

            /// <summary>
            /// Same run counting as getRowNumber, but top to bottom down one column. Each run is
            /// returned as its own string so renderImage can stack them.
            /// </summary>
            private List<string> getColumnNumber(int columnNumber)
            {
                List<string> toReturn = new List<string>();
                int currentHoldingNumbers = 0;
                for (int i = 0; i < gridSize; i++)
                    {
                        if (grid[columnNumber,i].isPartOfImage())
                        {
                            currentHoldingNumbers++;
                        }
                        else if (currentHoldingNumbers > 0)
                        {
                            toReturn.Add(currentHoldingNumbers.ToString());
                            currentHoldingNumbers = 0;
                        }
                    }
                if (currentHoldingNumbers != 0) toReturn.Add(currentHoldingNumbers.ToString());

                if (toReturn.Count == 0)
                {
                    // The list is empty at this point, so this adds "0", matching the row clue for
                    // an empty line.
                    toReturn.Add("" + toReturn.Count);
                }
                return toReturn;
            }
  
            /// <summary>
            /// True once every square has finished its grow-in animation. LoadingGrid waits on it
            /// before clues start to appear.
            /// </summary>
            private bool gridReady()
            {
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        if (!this.grid[i, j].isReady())
                            return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// True while any square has not yet been told to start.
            /// </summary>
            private bool squaresStillToStart()
            {
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        if (!this.grid[i, j].hasStarted())
                            return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// True when every square in the row is dealt with: picture squares highlighted, all
            /// others removed. renderImage uses it to colour the row clue green.
            /// </summary>
            private bool rowComplete(int rowNumber)
            {
                for (int i = 0; i < this.gridSize; i++)
                {
                    if (!this.grid[i, rowNumber].dealtWith())
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Column version of rowComplete; it drives the column clue colour.
            /// </summary>
            private bool columnComplete(int columnNumber)
            {
                for (int i = 0; i < this.gridSize; i++)
                {
                    if (!this.grid[columnNumber, i].dealtWith())
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Starts one unstarted square, trying a random one first. If that square has already
            /// started, it scans forward from the random row, checking only columns from the random
            /// column onward, and then scans the whole grid from the top. It does nothing once
            /// every square has started.
            /// </summary>
            private void startSquare()
            {
                // Pick a random square, then work out if it has started. If it has pick one forwards/backwards to speed up startup.
                int randomX = Global.rand.Next(this.gridSize);
                int randomY = Global.rand.Next(this.gridSize);
                // A fresh random square is used as-is, so early start-ups appear scattered.
                if (!this.grid[randomX, randomY].hasStarted())
                {
                    this.grid[randomX, randomY].Start();
                }
                else if(this.squaresStillToStart())
                {
                     // Find square foreward then start.
                    for (int j = randomY; j < this.gridSize; j++)
                    {
                        // The column loop starts at randomX on every row, so this pass never looks
                        // left of it; the full scan below covers the rest.
                        for (int i = randomX; i < this.gridSize; i++)
                        {
                            if (!this.grid[i, j].hasStarted())
                            {
                                this.grid[i, j].Start();
                                return;
                            }
                        }
                    }
                    // Find square backwards if no more forwards.
                    for (int j = 0; j < this.gridSize; j++)
                    {
                        // Fallback pass from (0,0), reached when the forward pass found nothing.
                        for (int i = 0; i < this.gridSize; i++)
                        {
                            if (!this.grid[i, j].hasStarted())
                            {
                                this.grid[i, j].Start();
                                return;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// On completion, resets picture squares to white, dropping any yellow highlight or
            /// flash tint.
            /// </summary>
            private void resetColors()
            {
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        if (this.grid[i, j].isPartOfImage())
                            this.grid[i, j].setColor(Color.White);
                    }
                }
            }

            /// <summary>
            /// Complete means every non-picture square is removed. Picture squares do not need to
            /// be highlighted.
            /// </summary>
            public bool isComplete()
            {
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        if (!grid[i, j].isPartOfImage() && !grid[i, j].isRemoved())
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Debug shortcut: asks every non-picture square to remove itself with pitch 0. Each
            /// one then explodes through its own animation.
            /// </summary>
            private void removeAllBlocks()
            {
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        if (!this.grid[i, j].isPartOfImage())
                        {
                            this.grid[i, j].removeFromGrid(0f);
                        }
                    }
                }
            }

            /// <summary>
            /// The play area is the safe zone minus the HUD's width, and the image is centred in
            /// it. The particle manager gets the scaled image's on-screen top-left and scale so it
            /// can map square positions to the screen as topLeft + position × scale.
            /// </summary>
            public void setPlayArea(int hudLoc)
            {
                displayedPlayArea = new Rectangle(Picbox.TileSafeZone.X, Picbox.TileSafeZone.Y, Picbox.TileSafeZone.Width - hudLoc, Picbox.TileSafeZone.Height);
                this.finalImageLoc = new Vector2(displayedPlayArea.Center.X, displayedPlayArea.Center.Y);
                // finalImage here is the enlarged target, so the top-left includes the extra
                // square's margin.
                discardedSquareManager.setBase(Picbox.BackBufferHeight, new Vector2(finalImageLoc.X - (finalImage.Width * scale / 2), finalImageLoc.Y - (finalImage.Height * scale / 2)), scale);
            }

            /// <summary>
            /// Linear search over all squares. It returns null when the position is inside no
            /// square's hit rectangle, which is centred on the square's location.
            /// </summary>
            public Square getSelection(Vector2 pos)
            {
                
                for (int xCount = 0; xCount < gridSize; xCount++)
                {
                    for (int yCount = 0; yCount < gridSize; yCount++)
                    {
                        if (grid[xCount,yCount].getArea().Contains((int)pos.X,(int)pos.Y))
                        {
                            return grid[xCount,yCount];
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Draws the render target with its centre on finalImageLoc, at layer 0.9, behind the
            /// HUD. Particles are drawn after it in screen space.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch)
            {
                spriteBatch.Draw(finalImage, finalImageLoc, null, Color.White, 0f, new Vector2(finalImage.Bounds.Center.X, finalImage.Bounds.Center.Y), scale, SpriteEffects.None, 0.9f);
                discardedSquareManager.Draw(spriteBatch);
                // Result buttons show only after saving, and only while the storage device is not
                // busy.
                if (this.currentGridState == GridState.ShowResults && this.saved && !Global.SaveDevice.IsBusy)
                    buttons.Draw(spriteBatch);
            }

            public void setBackground(Background backGroundIn)
            {
                this.backGround = backGroundIn;
            }

            /// <summary>
            /// Redraws the whole board into finalImage. It draws every square, then for each index
            /// below showNumbersUpTo both that column's clues and that row's clues, their
            /// backgrounds, cursor guide strips and grid lines. Inside this batch, lower depth is
            /// in front: cursor (0.5), black lines (0.998), gray lines (0.999), clue text (0.9998),
            /// clue backgrounds (0.9999), guides (1).
            /// </summary>
            public void renderImage()
            {
                this.GraphicsDevice.SetRenderTarget(finalImage);
                this.GraphicsDevice.Clear(Color.Transparent);
                this.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        this.grid[i, j].Draw(this.spriteBatch);
                    }
                }
                // Draw row/column numbers
                for (int i = 0; i < columnNumbers.Length; i++)
                {
                    // Clues appear one row and one column at a time as showNumbersUpTo rises
                    // during loadingNumbers.
                    if (i < showNumbersUpTo)
                    {
                        Color toDraw;
                        // Green once every square in the column is dealt with, red otherwise.
                        if (columnComplete(i))
                            toDraw = Color.Green;
                        else
                        {
                            toDraw = Color.Red;
                        }
                        Vector2 chosenLoc;
                        int toMinus = 0;
      
                        //Work out toMinus
                        foreach (string s in columnNumbers[i])
                            {
                                // Works out the same stacked height the constructor measured for
                                // this column.
                                Vector2 sizeOfString = Global.Font_Numbers.MeasureString(s);
                                toMinus += (int)(sizeOfString.Y - 20); 
                            }
                        // Starts the stack toMinus pixels above the column's top square, shifted
                        // back by half a square because squares are centre-anchored.
                        chosenLoc = locToDraw + new Vector2(squareImage.Width * i, -toMinus) - new Vector2(squareImage.Width / 2, squareImage.Height / 2 + 5);
                        // Draws the column's runs top to bottom.
                        foreach (string s in columnNumbers[i])
                        {
                            Vector2 size = Global.Font_Numbers.MeasureString(s);
                            // Local scale for this one clue; it hides the Grid's own scale field.
                            float scale = 1f;
                            while (size.X * scale > squareImage.Width - 4) scale -= 0.01f;
                            // Each clue is centred in the column, at the scale worked out above so
                            // it fits the square width.
                            spriteBatch.DrawString(Global.Font_Numbers, s, chosenLoc + new Vector2(squareImage.Width / 2, squareImage.Height / 2), Color.Black, 0, new Vector2(size.X / 2, size.Y / 2), scale, SpriteEffects.None, 0.9998f);
                            // Moves down by the line height minus 20, so stacked clues overlap
                            // just as the constructor assumed.
                            chosenLoc.Y += size.Y - 20;
                        }

                        // After the loop chosenLoc.Y is at the bottom of the stack. Going back up
                        // by toMinus (plus 5) lays the coloured background behind the whole stack.
                        this.spriteBatch.Draw(
                            numbersColumnBackground,
                            new Rectangle((int)chosenLoc.X, (int)chosenLoc.Y - toMinus + 5, numbersColumnBackground.Width, toMinus),
                            null,
                            toDraw,
                            0f,
                            Vector2.Zero,
                            SpriteEffects.None,
                            0.9999f);
                        // A white strip behind the whole clue area marks the cursor's column.
                        if (cursor.getSelection().getGridPos().X == i)
                        this.spriteBatch.Draw(
                            Global.pixel,
                            new Rectangle((int)chosenLoc.X, (int)chosenLoc.Y-columnNumberHeight, numbersColumnBackground.Width, columnNumberHeight),
                            null,
                            guideColor,
                            0f,
                            Vector2.Zero,
                            SpriteEffects.None,
                            1f);
                        // Every fifth column boundary, starting with the first, gets a black line
                        // in front of the slate-gray ones. Both kinds run from the top of the
                        // target down past the grid.
                        if (i%5==0)
                        spriteBatch.Draw(
                            Global.pixel,
                            new Rectangle((int)chosenLoc.X - lineThickness/2, 0, lineThickness, (int)locToDraw.Y + squareImage.Height * gridSize),
                            null,
                            Color.Black,
                            0f,
                            Vector2.Zero, SpriteEffects.None, 0.998f);
                        else
                         spriteBatch.Draw(
                           Global.pixel,
                            new Rectangle((int)chosenLoc.X - lineThickness/2,0, lineThickness, (int)locToDraw.Y + squareImage.Height * gridSize),
                           null,
                            Color.SlateGray,
                            0f,
                            Vector2.Zero, SpriteEffects.None, 0.999f);
                        // Closes the right edge after the last column.
                        if (i == columnNumbers.Length-1) //Last notation
                        spriteBatch.Draw(
                          Global.pixel,
                           new Rectangle((int)(chosenLoc.X+ squareImage.Width) - lineThickness/2, 0, lineThickness, (int)locToDraw.Y + squareImage.Height * gridSize),
                          null,
                           Color.Black,
                           0f,
                           Vector2.Zero, SpriteEffects.None, 0.998f);
                    }
                        // The same index handles the row clues, so rows and columns appear
                        // together.
                        if (i < showNumbersUpTo)
                        {
                            // Draw row numbers
                            Color toDraw = new Color();
                            Vector2 sizeOfString = new Vector2();
                        if (rowComplete(i))
                            toDraw = Color.Green;
                        else
                        {
                            toDraw = Color.Red;
                        }
                        // Row clues use the same font the constructor measured for rowNumberWidth.
                        sizeOfString = Global.Font_Comic60.MeasureString(rowNumbers[i]);
                        // Right-aligns the clue so it ends half a square left of the row's first
                        // square centre.
                        Vector2 chosenLoc = locToDraw + new Vector2(-sizeOfString.X, squareImage.Height * i) - new Vector2(squareImage.Width / 2, squareImage.Height / 2);

                        spriteBatch.DrawString(Global.Font_Comic60, rowNumbers[i], chosenLoc - new Vector2(5, 5), Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, 0.9998f);

                        // The coloured background reaches 20 pixels further left than the text.
                        spriteBatch.Draw(numbersRowBackground, new Rectangle((int)chosenLoc.X - 20, (int)chosenLoc.Y, (int)sizeOfString.X + 20, this.numbersRowBackground.Height), null, toDraw, 0f, Vector2.Zero, SpriteEffects.None, 0.9999f);
                        // White strip across the clue margin for the cursor's row.
                        if (cursor.getSelection().getGridPos().Y == i)
                        spriteBatch.Draw(
                           Global.pixel,
                            new Rectangle(0, (int)chosenLoc.Y, rowNumberWidth, numbersRowBackground.Height),
                           null,
                            guideColor,
                            0f,
                            Vector2.Zero,
                            SpriteEffects.None,
                            1f);
                        // Same every-fifth rule as the columns, drawn horizontally across the
                        // clues and the grid.
                        if (i % 5 == 0)
                            spriteBatch.Draw(
                              Global.pixel,
                               new Rectangle(0, (int)chosenLoc.Y - lineThickness / 2, (int)locToDraw.X + squareImage.Width * gridSize, lineThickness),
                              null,
                               Color.Black,
                               0f,
                               Vector2.Zero, SpriteEffects.None, 0.998f);
                        else
                            spriteBatch.Draw(
                              Global.pixel,
                               new Rectangle(0, (int)chosenLoc.Y - lineThickness / 2, (int)locToDraw.X + squareImage.Width * gridSize, lineThickness),
                              null,
                               Color.SlateGray,
                               0f,
                               Vector2.Zero, SpriteEffects.None, 0.999f);
                        if (i == columnNumbers.Length - 1) //Last notation
                            spriteBatch.Draw(
                          Global.pixel,
                           new Rectangle(0, (int)(chosenLoc.Y + squareImage.Height) - lineThickness / 2, (int)locToDraw.X + squareImage.Width * gridSize, lineThickness),
                          null,
                           Color.Black,
                           0f,
                           Vector2.Zero,
                           SpriteEffects.None, 0.998f);

                    }
                }
                // The cursor is drawn only while playing, so it is hidden during load-in and
                // results.
                if (this.currentGridState == GridState.Running) cursor.Draw(this.spriteBatch);
                this.spriteBatch.End();
                GraphicsDevice.SetRenderTarget(null);
            }

            /// <summary>
            /// True only if every picture square was struck by mistake. It drives one awardment at
            /// results time.
            /// </summary>
            private bool hitAllWrongBlocks()
            {
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                        if (this.grid[i, j].isPartOfImage() && !this.grid[i, j].clickedInError())
                            return false;
                }
                return true;
            }

            /// <summary>
            /// Squares and particles update in every state, so animations keep running during
            /// load-in, completion and results. Only the block for the current state runs each
            /// frame.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                buttons.Update();
                // Debug builds can clear the board with B.
                if (Global.DEBUG && Global.controller.B_Pressed()) this.removeAllBlocks();
                
                for (int j = 0; j < this.gridSize; j++)
                {
                    for (int i = 0; i < this.gridSize; i++)
                    {
                        this.grid[i, j].Update(gameTime);
                    }
                }
                if (this.currentGridState == GridState.LoadingGrid)
                {
                    if (this.squaresStillToStart())
                    {
                        // Each tick starts one square when the countdown expires. With 2 ms ticks
                        // on a 20×20 grid, at most two squares start per update, so 400 squares
                        // take about 200 updates to start.
                        this.timeTillNextStart -= gameTime.ElapsedGameTime;
                        if (this.timeTillNextStart <= TimeSpan.Zero)
                        {
                            this.startSquare();
                            // The second start makes up for very short intervals, which would
                            // otherwise take far longer than a second overall.
                            if (timeBetweenStarts.Milliseconds < 3 && squaresStillToStart()) startSquare();
                            this.timeTillNextStart = this.timeBetweenStarts;
                        }
                        // Shows "Get Ready..." again whenever the queue empties while squares are
                        // still starting.
                        if (Global.messages.messageQueueClear()) Global.messages.addMessage("Get Ready...", false, Color.DarkOrange, true);
                    }
                    else if (this.gridReady())
                    {
                        // Clues start appearing only after every square has started and finished
                        // growing in. The loading message is then closed.
                        currentGridState = GridState.loadingNumbers;
                        Global.messages.closeAllMessages();
                    }
                }
                else if (this.currentGridState == GridState.loadingNumbers)
                {
                    // Each tick reveals the clues of one more row and column.
                    if (showNumbersUpTo < gridSize)
                    {
                        this.timeTillNextStart -= gameTime.ElapsedGameTime;
                        if (this.timeTillNextStart <= TimeSpan.Zero)
                        {
                            this.showNumbersUpTo++;
                            // Pitch goes up with progress: showNumbersUpTo / gridSize. A 10×10
                            // grid gives 0.1, 0.2 … 1.0. The clamp keeps it in the range
                            // SoundEffect accepts.
                            float pitchLoc = showNumbersUpTo;
                            pitchLoc /= gridSize;
                            pitchLoc = MathHelper.Clamp(pitchLoc, -1f, 1f);
                            this.pop.Play(1f, pitchLoc, 0f);
                            // Clues appear every 60 ms, so a 10×10 grid shows all its clues in
                            // about 0.6 s.
                            this.timeTillNextStart = new TimeSpan(0, 0, 0, 0, 60);
                        }
                    }
                    else
                    {
                        this.currentGridState = GridState.Ready;
                        // "GO!!!" is queued without a background and closes itself after its hold.
                        Global.messages.addMessage("GO!!!", false, Color.Green, false);
                    }

                }
                else if (this.currentGridState == GridState.Ready)
                {
                    // Ready lasts exactly one update before play begins.
                    currentGridState = GridState.Running;
                }
                else if (this.currentGridState == GridState.Running)
                {
                    // Counts down the post-unpause guard set by GameScreen.Unpause.
                    if (this.pauseTimer > TimeSpan.Zero) pauseTimer -= gameTime.ElapsedGameTime;
                    this.cursor.Update(gameTime);
                    // Holding A adds the cursor's square to the removal queue once the guard has
                    // run out. MarkForRemoval keeps the queue in one straight line.
                    if (Global.controller.A_Held() && this.pauseTimer <= TimeSpan.Zero) markForRemoval.addToList(cursor.getSelection());
                    // Holding X toggles highlights along the drag, except on squares already
                    // queued for removal.
                    if (Global.controller.X_Held() && !markForRemoval.isBeingRemoved(cursor.getSelection())) highlightBlocks.highlightBlock(cursor.getSelection());
                    // Holding Y numbers squares along the drag so runs can be counted.
                    if (Global.controller.Y_Held()) counter.countBlock(cursor.getSelection());
                    markForRemoval.Update(gameTime);
                    highlightBlocks.Update();
                    counter.Update(gameTime);
                    // Checked after this frame's removals have been processed.
                    if (this.isComplete())
                    {
                        this.currentGridState = GridState.Complete;
                        // The clapping sound plays quietly as completion feedback.
                        this.clapping.Play(0.1f, 0f, 0f);
                        this.resetColors();
                        // The congratulation banner needs a prompt to close; the pulsing below
                        // ends by closing all messages.
                        Global.messages.addMessage(getCompletedMessage(), false, Color.Green, true);
                    }
                }
                else if (this.currentGridState == GridState.Complete)
                {
                    // Pulses a random idle picture square every 80 ms.
                    this.timeBetweenPulsate -= gameTime.ElapsedGameTime;
                    if (this.timeBetweenPulsate <= TimeSpan.Zero)
                    {
                        this.timeBetweenPulsate = new TimeSpan(0, 0, 0, 0, 80);
                        this.totalPulsates--;
                        this.pulsateGrid();
                        if (this.totalPulsates == 0)
                        {
                            Global.messages.closeAllMessages();
                            // After the last pulse, opens the results panel with the minimap as
                            // the picture and the static HUD's time and mistakes.
                            Global.messages.addResultsScreen(gridName, hud.getMiniMap(), targetTime, hud.getActualTime(), hud.getMistakes());
                            this.currentGridState = GridState.ShowResults;
                        }
                    }
                }
                else if (this.currentGridState == GridState.ShowResults)
                {
            
                    // Waits until storage is ready, results are not yet saved, and every message
                    // has finished its zoom-in.
                    if (Global.SaveDevice.IsReady && !saved && Global.messages.isIdle())
                    {
                        // One star for finishing, one for no mistakes, one for beating the target
                        // time. One mistake inside the target gives 2. The running star total only
                        // gains the improvement on a previous best: 3 stars after a best of 1 adds
                        // 2.
                        this.starsEarned = 1;
                        if (hud.getMistakes() == 0) starsEarned++;
                        if (hud.getActualTime() <= targetTime) starsEarned++;

                        // Check for awardments.
                        if (starsEarned == 3) Global.awardments.firstThreeStars.unlock();
                        // Finishing within ten seconds unlocks its own awardment.
                        if (hud.getActualTime() <= new TimeSpan(0, 0, 10)) Global.awardments.tenSeconds.unlock();

                        // This obviously get complicated if there is a previous score
                        if (puzzleTemp.best == null) Global.awardments.starsEarned += starsEarned;
                        else if (puzzleTemp.best.stars < starsEarned) Global.awardments.starsEarned += starsEarned - puzzleTemp.best.stars;

                        // When did we complete this puzzle?
                        int completedInMonth = DateTime.Now.Month - 1;
                        // DateTime months run 1–12, so the index is 0–11 and each month unlocks a
                        // different seasonal awardment.
                        UnlockSeasonal(completedInMonth);

                        if (hitAllWrongBlocks()) Global.awardments.hitAllWrongBlocks.unlock();
                        // Save the new results if it is an improvement.
                        ResultsData currentResults = new ResultsData(hud.getActualTime(), hud.getMistakes(), this.starsEarned);
                        // Each field keeps its best value on its own: fewest mistakes, most stars,
                        // shortest time. The saved record can therefore mix values from different
                        // runs.
                        if(puzzleTemp.best != null && puzzleTemp.best.mistakes < currentResults.mistakes) currentResults.mistakes = puzzleTemp.best.mistakes;
                        if(puzzleTemp.best != null && puzzleTemp.best.stars > currentResults.stars) currentResults.stars = puzzleTemp.best.stars;
                        // The four time parts are copied together so the saved time stays
                        // consistent.
                        if(puzzleTemp.best != null &&puzzleTemp.best.getTime() < currentResults.getTime())
                        {
                            currentResults.time_hours = puzzleTemp.best.time_hours;
                            currentResults.time_Min = puzzleTemp.best.time_Min;
                            currentResults.time_Sec = puzzleTemp.best.time_Sec;
                            currentResults.time_ms = puzzleTemp.best.time_ms;
                        }
                        // Stores the merged record under this puzzle's number and writes the whole
                        // collection to the file for this puzzle type.
                        Global.resultsDataCollection.results[puzzleTemp.puzzleNumber] = currentResults;
                        Global.Save(puzzleTemp.puzzleType, Global.resultsDataCollection, typeof(ResultsDataCollection));
                        // With a previous best, the in-memory copy is updated now. With none, the
                        // block below fills it in once the save has finished.
                        if (puzzleTemp.best != null) puzzleTemp.best = currentResults;
                        

                        // Set in the same update as the save call; the later checks also wait for
                        // the device to stop being busy.
                        saved = true;

                    }
                    // A first-time completion is counted once, after the save has finished. The
                    // in-memory best is also filled in, so a replay of this PuzzleTemp counts as a
                    // repeat.
                    if (puzzleTemp.best == null && saved && !Global.SaveDevice.IsBusy && !updatedAwardmentStats)
                    {
                        Global.awardments.puzzlesComplete++;
                        puzzleTemp.best = new ResultsData(hud.getActualTime(), hud.getMistakes(), this.starsEarned);
                        updatedAwardmentStats = true;
                    }
                    // A picks the next puzzle, B the puzzle menu and X a replay, but only once
                    // saving has finished. Closing the messages lets the queue drain and the
                    // transition below run.
                    if (Global.controller.A_Pressed() && saved && !Global.SaveDevice.IsBusy)
                    {
                        Global.messages.closeAllMessages();
                        this.nextAction = NextAction.NextPuzzle;
                        }
                    else if (Global.controller.B_Pressed() && saved && !Global.SaveDevice.IsBusy)
                    {
                        Global.messages.closeAllMessages();
                        this.nextAction = NextAction.Menu;
                        }
                    else if (Global.controller.X_Pressed() && saved && !Global.SaveDevice.IsBusy)
                    {
                        Global.messages.closeAllMessages();
                        this.nextAction = NextAction.Replay;
                        }
                    // The results panel needs a prompt to close, so the queue empties only after
                    // one of the choices above has closed it.
                    if (Global.messages.messageQueueClear())
                    {
                        // The song stops before any transition begins.
                        Global.stopSong();
                        // Each transition waits for any running fade to end.
                        if (this.nextAction == NextAction.Menu && !Global.fade.isWorking())
                            Global.fade.startFade(new PuzzleSelectScreen(Global.Content, Global.GraphicsDevice, puzzleTemp.puzzleType), true);

                        else if (this.nextAction == NextAction.Replay && !Global.fade.isWorking())
                            Global.fade.startFade(new GameScreen(Global.Content, GraphicsDevice, "", puzzleTemp), true);

                        else if (this.nextAction == NextAction.NextPuzzle && !Global.fade.isWorking())
                        {
                            // The next puzzle is built from the next number. Any exception while
                            // building it falls back to the puzzle select screen.
                            try
                            {
                                int toPassOn = puzzleTemp.puzzleNumber + 1;
                                // The puzzle's path is the directory string with the number
                                // appended. The saved result for that number is passed as its
                                // best.
                                PuzzleTemp temp = new PuzzleTemp(puzzleTemp.directoryLoc + toPassOn, toPassOn, puzzleTemp.puzzleType, puzzleTemp.directoryLoc,Global.resultsDataCollection.results[toPassOn]);
                                Global.fade.startFade(new GameScreen(Global.Content, GraphicsDevice, "", temp), true);
                            }
                            catch (Exception)
                            {
                                Global.fade.startFade(new PuzzleSelectScreen(Global.Content, Global.GraphicsDevice, puzzleTemp.puzzleType), true);
                            }



                        }
                    }
                }
                // Particles keep falling in every grid state.
                discardedSquareManager.Update(gameTime);
            }

            /// <summary>
            /// Picks one of seven congratulation lines at random.
            /// </summary>
            private string getCompletedMessage()
            {
                string[] toUse = new String[] { "Puzzle Complete!!!", "You Did It!!!", "You > All", "Congratulations!!!", "Well Done!!!", "Awesome!!!", "Good Work!!!" };
                return toUse[Global.rand.Next(toUse.Length)];
            }

            /// <summary>
            /// Each month index 0–11 unlocks a different seasonal awardment; other values unlock
            /// nothing.
            /// </summary>
            private void UnlockSeasonal(int s)
            {
                if (s == 0) Global.awardments.newYears.unlock();
                else if (s == 1) Global.awardments.Valenines.unlock();
                else if (s == 2) Global.awardments.stPatricks.unlock();
                else if (s == 3) Global.awardments.aprilFools.unlock();
                else if (s == 4) Global.awardments.mothersDay.unlock();
                else if (s == 5) Global.awardments.fathersDay.unlock();
                else if (s == 6) Global.awardments.independenceDay.unlock();
                else if (s == 7) Global.awardments.summer.unlock();
                else if (s == 8) Global.awardments.laborDay.unlock();
                else if (s == 9) Global.awardments.halloween.unlock();
                else if (s == 10) Global.awardments.thanksgiving.unlock();
                else if (s == 11) Global.awardments.christmas.unlock();
            }

            /// <summary>
            /// Restarts the grow animation on one random picture square that is not already
            /// pulsing. It returns at once when there is no such square, which keeps the retry loop
            /// below from running forever.
            /// </summary>
            private void pulsateGrid()
            {
                // isPulsating means the square is scaled above 1, i.e. in the middle of its grow
                // animation.
                if (!grid.Cast<Square>().Any(s => s.isPartOfImage() && !s.isPulsating())) return;
                int currentX = Global.rand.Next(gridSize);
                int currentY = Global.rand.Next(gridSize);
                // Keeps drawing random cells until it lands on an idle picture square.
                while (!grid[currentX, currentY].isPartOfImage() || grid[currentX, currentY].isPulsating())
                {
                    currentX = Global.rand.Next(gridSize);
                    currentY = Global.rand.Next(gridSize);
                }
                grid[currentX, currentY].Pulsate();
            }
#endregion
        }

        /// <summary>
        /// Overlay menu shown while GameScreen.pause is set. Up and down move the selection with
        /// wrap-around, the selected item swells and shrinks, and A acts on the item's text. In
        /// trial mode a fifth item is added; once trial mode ends the item is removed and the game
        /// fades to the title.
        /// </summary>
        class PauseMenu
        {
            List<string> menu;
            Vector2 startPos;
            GameScreen gameScreen;
            SoundEffect pop;
            SoundEffect click;

            /// <summary>
            /// Black at alpha 150 dims the game behind the menu.
            /// </summary>
            Color darken = new Color(0, 0, 0, 150);
            /// <summary>
            /// Swings between about 0.97 and 1.03, changed once per Update.
            /// </summary>
            float selectedTextSize = 1f;
            bool selectedTextEnlarging = true;
            /// <summary>
            /// Index into menu; it wraps in both directions.
            /// </summary>
            int currentSelection = 0;

            public PauseMenu(GameScreen gs, SoundEffect popIn)
            {
                this.pop = popIn;
                this.gameScreen = gs;   
                menu = new List<string>();
                menu.Add("Continue");
                menu.Add("Restart Puzzle");
                menu.Add("Puzzle Select");
                menu.Add("Exit");
                // Items are centred horizontally, starting at y = 300 and spaced 45 pixels apart.
                startPos = new Vector2(Picbox.BackBufferWidth / 2, 300);
                click = Global.Content.Load<SoundEffect>("Sounds\\click");
                // The unlock item exists only while the game is in trial mode.
                if (Guide.IsTrialMode) menu.Add("Unlock Full Game");
            }

            public void Draw(SpriteBatch spriteBatch)
            {
                spriteBatch.Draw(Global.pixel, Picbox.ScreenZone, null, darken, 0f, Vector2.Zero, SpriteEffects.None, 0.1f);
                // Layer 0.1 for the dimming and 0.05 for text put the menu in front of every other
                // layer in GameScreen's batch.
                Global.DrawText(spriteBatch, "Paused", Color.Black, Color.Green, 1f, 0f, startPos - new Vector2(0, 50), Global.largeFont, 0.05f);
                for (int i = 0; i < menu.Count; i++)
                {
                    // The selected item is drawn yellow at the pulsing size; the others are a
                    // translucent olive at normal size.
                    if (i == currentSelection) Global.DrawText(spriteBatch, menu[i], Color.Black, Color.Yellow, selectedTextSize, 0f, startPos + new Vector2(0, 45 * i), Global.largeFont, 0.05f);
                    else Global.DrawText(spriteBatch, menu[i], Color.Black, new Color(150, 150, 0, 150), 1f, 0f, startPos + new Vector2(0, 45 * i), Global.largeFont, 0.05f);
                }
            }

            /// <summary>
            /// Moves the selection, animates the selected text, watches for the trial ending, then
            /// handles A or B.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                if (Global.controller.Menu_Down_Pressed(gameTime))
                {
                    currentSelection++;
                    // Moving down from the last item wraps to 0.
                    if (currentSelection == menu.Count) currentSelection = 0;
                    click.Play(0.5f, 0f, 0f);
                }
                else if (Global.controller.Menu_Up_Pressed(gameTime))
                {
                    currentSelection--;
                    // Moving up from 0 wraps to the last item.
                    if (currentSelection < 0) currentSelection = menu.Count - 1;
                    click.Play(0.5f, 0f, 0f);
                }

                // At 0.002 per update, going between 0.97 and 1.03 takes about 30 updates in each
                // direction.
                const float ENLARGE_SPEED = 0.002f;

                if (selectedTextEnlarging)
                {
                    selectedTextSize += ENLARGE_SPEED;
                    if (selectedTextSize >= 1.03f) selectedTextEnlarging = false;
                }
                else
                {
                    selectedTextSize -= ENLARGE_SPEED;
                    if (selectedTextSize <= 0.97f) selectedTextEnlarging = true;
                }
                // If the game stops being a trial while paused, the unlock item is removed, the
                // selection resets and the game returns to the title screen.
                if (!Guide.IsTrialMode && menu.Contains("Unlock Full Game"))
                {
                    menu.Remove("Unlock Full Game");
                    currentSelection = 0;
                    Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0", false), false);
                }
                // A acts on the item's text, and the pop plays whether or not the action ran.
                if (Global.controller.A_Pressed())
                {
                    // Selection is by item text, so the strings here must match those in
                    // handleSelection.
                    handleSelection(menu[currentSelection]);
                    pop.Play(0.5f, 0f, 0f);
                }
                else if (Global.controller.B_Pressed())
                    gameScreen.pause = false;
            }

            /// <summary>
            /// Matches item text. Restart, Puzzle Select and Exit do nothing while a fade is
            /// already running; each stops the song before starting its fade. Restart reuses the
            /// same PuzzleTemp, so the saved best carries over.
            /// </summary>
            private void handleSelection(string s)
            {
                if (s == "Continue")
                {
                    // Goes through Unpause rather than clearing the flag, so the 250 ms guard
                    // blocks the A press from starting a removal.
                    gameScreen.Unpause();
                }
                else if (s == "Restart Puzzle" && !Global.fade.isWorking())
                {
                    Global.stopSong();
                    Global.fade.startFade(new GameScreen(Global.Content, Global.GraphicsDevice, "", gameScreen.puzzleTemp), true);
                }
                else if (s == "Puzzle Select" && !Global.fade.isWorking())
                {
                    Global.stopSong();
                    Global.fade.startFade(new PuzzleSelectScreen(Global.Content, Global.GraphicsDevice, gameScreen.puzzleTemp.puzzleType), true);
                }
                else if (s == "Exit" && !Global.fade.isWorking())
                {
                    Global.stopSong(); 
                    Global.fade.startFade(new TitleScreen(Global.Content, Global.GraphicsDevice, "0", false), false);
                }
                else if (s == "Unlock Full Game") Global.root.UnlockGame(Global.controller.gamer, Global.controller.getIndex());
            }
        }

        #region Underlying Classes
        /// <summary>
        /// One cell of the puzzle and its animations. start/ready run the grow-in, flipTile
        /// squeezes the width to flip colour, explode plays a removal, and isShaking, flashing and
        /// showCross give short feedback. clickedOn means the square was removed, or was a picture
        /// square struck by mistake. highlighted marks it as believed to be picture.
        /// </summary>
        class Square
        {
            #region Variables
            Vector2 numberStringSize;
            DiscardedSquareManager discardedSquareManager;
            Texture2D image;
            Texture2D colorblindImage;
            Texture2D cross;
            Texture2D crackedImage;
            Vector2 loc;
            bool partOfImage;
            Vector2 origin;
            Rectangle area;
            Rectangle areaToDraw;
            bool flipTile = false;
            SoundEffect flip;
            SoundEffect error;
            SoundEffect pop;
            float pitch;
            Vector2 gridPos;

            bool enlarging = true;
            bool start = false;
            bool ready = false;
            /// <summary>
            /// Picks which of the G, B and R channels stays untouched when tinting. Channel 0 keeps
            /// green, 1 keeps blue, 2 keeps red, so squares tint toward different hues.
            /// </summary>
            int colorChannel = Global.rand.Next(3);
            int number = 0;
            bool showNumber = false;
            float numberScale = 1f;
            /// <summary>
            /// Starts at 0, so the square is invisible until Start and the grow-in begin.
            /// </summary>
            float scale = 0f;
            float enlargeSpeed = 0.2f;
            float rotation = 0;
            bool clickedOn = false;
            bool highlighted = false;
            bool explode = false;
            Color color = Color.White;
            /// <summary>
            /// Layer depth inside the grid batch. Growing squares lower it so they draw in front of
            /// their neighbours.
            /// </summary>
            float layer = 1;
            Vector2 shakeBy = new Vector2();
            bool flashing = false;
            TimeSpan showCross = new TimeSpan();
            bool pulsating = false;
            TimeSpan shakeFreq = new TimeSpan(0, 0, 0, 0, 50);
            TimeSpan totalShakeTime = new TimeSpan(0, 0, 0, 0, 250);
            int shakeSize = 2;
            bool isShaking = false;
            #endregion Variables

            #region Functions
            /// <summary>
            /// Grid-cell constructor. The hit rectangle is centred on the location, matching the
            /// centred origin used for drawing. areaToDraw uses the location as its corner and is
            /// used for the flip drawing.
            /// </summary>
            public Square(Texture2D imageIn, Texture2D crossIn, Texture2D crackedIn, Vector2 locIn, bool partOfImageIn, SoundEffect flipIn, SoundEffect errorIn, SoundEffect popIn, DiscardedSquareManager discardedSquareManagerIn, Vector2 gridPosIn)
            {
                this.colorblindImage = Global.Content.Load<Texture2D>("Images\\colorblind");
                this.gridPos = gridPosIn;
                this.cross = crossIn;
                this.crackedImage = crackedIn;
                this.pop = popIn;
                this.error = errorIn;
                this.discardedSquareManager = discardedSquareManagerIn;
                this.flip = flipIn;
                this.image = imageIn;
                this.loc = locIn;
                this.partOfImage = partOfImageIn;
                // Integer halves of the texture size; all rotation and scaling is about this
                // centre.
                this.origin = new Vector2(image.Width / 2, image.Height / 2);
                this.area = new Rectangle((int)(loc.X - origin.X), (int)(loc.Y - origin.Y), image.Width, image.Height);
                this.areaToDraw = new Rectangle((int)loc.X, (int)loc.Y, image.Width, image.Height);
            }

            /// <summary>
            /// Lightweight constructor used for debris. The square is already started and ready at
            /// scale 1, sits on layer 0.5 and is not picture. Its flip sound and particle manager
            /// are null; Discarded only reads its texture, location and colour.
            /// </summary>
            public Square(Texture2D imageIn, Vector2 locIn, Color colorIn)
            {
                this.colorblindImage = Global.Content.Load<Texture2D>("Images\\colorblind");
                this.flip = null;
                this.image = imageIn;
                this.discardedSquareManager = null;
                this.enlarging = false;
                this.start = true;
                this.ready = true;
                this.scale = 1f;
                this.layer = 0.5f;
                this.loc = locIn;
                this.color = colorIn;
                this.partOfImage = false;
                this.origin = new Vector2(image.Width / 2, image.Height / 2);
                this.area = new Rectangle((int)(loc.X - origin.X), (int)(loc.Y - origin.Y), image.Width, image.Height);
                this.areaToDraw = new Rectangle((int)loc.X, (int)loc.Y, image.Width, image.Height);
            }

            public Rectangle getArea()
            {
                return this.area;
            }

            /// <summary>
            /// True for a picture square that has been struck by mistake.
            /// </summary>
            public bool clickedInError()
            {
                if (this.partOfImage && this.clickedOn)
                    return true;
                else
                    return false;
            }

            public void setColor(Color colorIn)
            {
                this.color = colorIn;
            }

            /// <summary>
            /// Re-runs the grow animation on a finished square. Clearing ready puts Update back on
            /// the grow branch. Because scale is already 1, one step reaches 1.2, enlarging flips
            /// off and a burst of stars spawns, then the square settles back to 1.
            /// </summary>
            public void Pulsate()
            {
                enlarging = true;
                this.enlargeSpeed = 0.2f;
                this.pulsating = true;
                this.ready = false;
            }

            public Vector2 getImageSize() { return new Vector2(image.Width, image.Height); }

            // Show a faded number in square.
            public void displayNumber(int numberIn)
            {
                this.number = numberIn;
                this.showNumber = true;

                this.numberStringSize = Global.Font_Numbers.MeasureString(number.ToString());
                // Shrinks numberScale by 0.01 until the number fits the square's width.
                // numberScale is never reset, so it only shrinks over later calls.
                while (this.numberStringSize.X * this.numberScale > this.image.Width)
                {
                    this.numberScale -= 0.01f;
                }
            }

            public bool hasNumber() { return showNumber; }

            public void hideNumber()
            {
                this.showNumber = false;
            }

            public Vector2 getGridPos() { return gridPos; }

            public void setLoc(Vector2 posIn)
            {
                loc = posIn;
                this.area = new Rectangle((int)(loc.X - origin.X), (int)(loc.Y - origin.Y), image.Width, image.Height);
                this.areaToDraw = new Rectangle((int)loc.X, (int)loc.Y, image.Width, image.Height);
            }

            public Texture2D getTexture() { return this.image; }

            public Color getColor() { return this.color; }

            public Vector2 getLoc() { return this.loc; }

            /// <summary>
            /// Handles a removal attempt in one of three ways. A free non-picture square explodes,
            /// counts as removed and returns false. A highlighted square shakes and plays the error
            /// sound but is not removed. An unhighlighted picture square is a mistake and returns
            /// true so the caller can add the penalty. An already removed non-picture square
            /// matches no branch and returns false.
            /// </summary>
            public bool removeFromGrid(float pitchIn)
            {
                this.pitch = pitchIn;
                // Caps the rising pitch from MarkForRemoval at 1, the top of the range SoundEffect
                // accepts.
                if (pitch > 1f) pitch = 1f;
                if (!this.clickedOn && !this.highlighted && !partOfImage)
                {
                    // Only starts the explosion; Update finishes it, spawns the debris and counts
                    // the block.
                    explode = true;
                    this.enlargeSpeed = 0.1f;
                    this.color = Color.White;
                    this.clickedOn = true;
                }
                else if (this.highlighted)
                {
                    // A highlighted square refuses removal with a shake and the error sound.
                    isShaking = true;
                    this.error.Play(0.5f, -1, 0f);
                }
                else if (this.partOfImage)
                {
                    this.flashing = false;
                    
                    this.color = Color.Yellow;
                    // A random quarter-turn (0, 90, 180 or 270 degrees) rotates the cracked
                    // texture drawn for mistakes.
                    this.rotation = MathHelper.ToRadians(Global.rand.Next(4) * 90);
                    this.error.Play(0.5f, -1, 0f);
                    // Marking it highlighted and removed means later strikes only shake it, and it
                    // counts as dealt with.
                    this.highlighted = true;
                    Global.controller.vibrate(new TimeSpan(0, 0, 0, 0, 500));
                    this.clickedOn = true;
                    // The cross shows for half a second; Update counts it down.
                    this.showCross = new TimeSpan(0, 0, 0, 0, 500);
                    return true;
                }
                return false;
            }

            // Toggle highlight on a square and start flip animation.
            public void highlight(float pitch)
            {
                // The pitch from HighlightBlocks rises along a drag and is kept within
                // SoundEffect's range.
                pitch = MathHelper.Clamp(pitch, -1f, 1f);
                // Removed squares cannot be toggled. The flip starts now, and Update applies the
                // new colour when the squeeze reaches zero width.
                if (!this.clickedOn)
                {
                    this.flipTile = true;
                    this.flashing = false;
                    this.flip.Play(0.5f, pitch, 0f);
                    this.highlighted = !this.highlighted;
                }
            }

            public bool isPartOfImage() { return this.partOfImage; }
            /// <summary>
            /// Grow and pulse animations push the scale above 1, so this is true for the duration
            /// of either.
            /// </summary>
            public bool isPulsating()
            {
                if (this.scale > 1f)
                    return true;
                else return false;
            }

            public bool isHighlighted() { return this.highlighted; }

            public bool isRemoved() { return this.clickedOn; }

            /// <summary>
            /// Called every frame for queued squares. It restarts the 250 ms shake whenever the
            /// previous one has ended, so queued squares keep shaking.
            /// </summary>
            public void markedForRemoval()
            {
                if (!this.isShaking)
                    this.isShaking = true;
            }

            public void rotateSprite(float rotateBy)
            {
                this.rotation += rotateBy;
            }

            /// <summary>
            /// Picture squares count once highlighted, others once removed. The clue colours and
            /// completion checks rely on this.
            /// </summary>
            public bool dealtWith()
            {
                if (this.partOfImage && this.highlighted)
                    return true;
                else if (!this.partOfImage && this.clickedOn)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// While started but not ready, runs the grow-in: scale climbs 0.2 per update to 1.2,
            /// then enlargeSpeed drops 0.015 per update, so the square overshoots and shrinks back
            /// to exactly 1, where it becomes ready. Once ready, runs the flip, shake, explode,
            /// flash and cross timers.
            /// </summary>
            public void Update(GameTime gameTime)
            {

                // Converts overshoot to colour: at scale 1.2 the tinted channels drop to 255 − 20
                // = 235.
                const float colorTransitionSpeed = 100; //Lower = Slower

                if (this.start && !this.ready)
                {
                    // Five steps of 0.2 reach 1.0 and the sixth passes it.
                    if (this.enlarging)
                        this.scale = this.scale + enlargeSpeed;
                    else
                    {
                        this.enlargeSpeed -= 0.015f;
                        // Tint depth follows how far the square is above scale 1.
                        float toPass = (this.scale - 1) * colorTransitionSpeed;

                        if (colorChannel != 0) this.color.G = (byte)(255 - toPass);
                        if (colorChannel != 1) this.color.B = (byte)(255 - toPass);
                        if (colorChannel != 2) this.color.R = (byte)(255 - toPass);

                        // Larger squares get a lower depth and draw in front; at scale 2 the layer
                        // is 0.9.
                        this.layer = 1 - ((this.scale - 1) / 10);
                        // The clamp floors the scale at exactly 1, which makes the equality test
                        // below reliable.
                        this.scale = MathHelper.Clamp(this.scale + enlargeSpeed, 1f, 100);
                        // At rest the square becomes ready, white and back on layer 1.
                        if (this.scale == 1)
                        {
                            this.ready = true;
                            this.color = Color.White;
                            this.layer = 1;
                        }
                    }
                    // The first time the scale passes 1, growth stops and the overshoot phase
                    // begins. Pulsing squares spawn their star burst at this point.
                    if (this.scale > 1 && this.enlarging)
                    {
                        this.enlarging = false;
                        if(this.pulsating) discardedSquareManager.AddStars(this.loc);
                    }
                }
                else if (this.ready)
                {
                    // Pixels removed from or added to the drawn width per update during a flip.
                    const int shaveSpeed = 10;
                    // Squeezes the width toward zero. At zero the colour becomes yellow if
                    // highlighted, otherwise white, and the width then grows back.
                    if (this.flipTile)
                    {
                        areaToDraw.Width -= shaveSpeed;
                        if (areaToDraw.Width <= 0)
                        {
                            this.flipTile = false;
                            if (this.highlighted)
                                this.color = Color.Yellow;
                            else
                                this.color = Color.White;
                        }
                    }
                    else if (areaToDraw.Width < image.Width)
                    {
                        // The lower clamp bound is the current width, so this step never shrinks
                        // it; it stops at the texture width.
                        areaToDraw.Width = (int)MathHelper.Clamp(areaToDraw.Width + shaveSpeed, areaToDraw.Width, this.image.Width);
                        // Reaching full width after a flip starts one shake.
                        if (areaToDraw.Width == this.image.Width) isShaking = true;
                    }

                    // Every 50 ms the horizontal offset swaps between +2 and −2 pixels. After 250
                    // ms the offset and both timers reset.
                    if (isShaking)
                    {
                        this.shakeFreq -= gameTime.ElapsedGameTime;
                        this.totalShakeTime -= gameTime.ElapsedGameTime;
                        if (this.shakeFreq <= TimeSpan.Zero)
                        {
                            if (this.shakeBy.X > 0) shakeBy.X = -this.shakeSize;
                            else shakeBy.X = shakeSize;
                            this.shakeFreq = new TimeSpan(0, 0, 0, 0, 50);
                        }
                        if (this.totalShakeTime <= TimeSpan.Zero)
                        {
                            this.shakeBy.X = 0;
                            this.totalShakeTime = new TimeSpan(0, 0, 0, 0, 250);
                            isShaking = false;
                        }
                    }

                    // Grows from scale 1 at 0.1 per update, slowing by 0.0052 each update. It
                    // tints like the grow-in and fades alpha by half the tint amount.
                    if (this.explode)
                    {
                        if (this.scale < 2)
                        {
                            this.scale += enlargeSpeed;
                            this.enlargeSpeed -= 0.0052f;
                            float toPass = (this.scale - 1) * colorTransitionSpeed;
                            if (colorChannel != 0) this.color.G = (byte)(255 - toPass);
                            if (colorChannel != 1) this.color.B = (byte)(255 - toPass);
                            if (colorChannel != 2) this.color.R = (byte)(255 - toPass);
                            // Alpha falls at half the tint rate, so at scale 2 it reaches about
                            // 205.
                            this.color.A = (byte)(255 - toPass / 2);
                            this.layer = 1 - ((this.scale - 1) / 10);
                        
                        }
                        else
                        {
                            // At scale 2 the square throws debris in its current colour, turns
                            // translucent black, plays the pop at its queued pitch and returns to
                            // scale 1.
                            this.discardedSquareManager.AddSquares(loc, this.image, this.color);
                            this.color = new Color(0, 0, 0, 150);
                            pop.Play(1f, this.pitch, 0f);
                            this.explode = false;
                            this.flashing = false;
                            this.scale = 1;
                            this.layer = 1;
                            // Counts toward the blocks-removed awardment statistic.
                            Global.awardments.blocksRemoved++;
                        }
                    }
                    if (flashing)
                    {
                        // Raises each tinted channel by 5 per update toward 255. After flash()
                        // drops them to 100, they are back to white in 31 updates. A later flash()
                        // then finds the square white and dips it again.
                        int flashSpeed = 5;
                        if (colorChannel != 0) this.color.G = (byte)MathHelper.Clamp(this.color.G + flashSpeed, 0f, 255f);
                        if (colorChannel != 1) this.color.B = (byte)MathHelper.Clamp(this.color.B + flashSpeed, 0f, 255f);
                        if (colorChannel != 2) this.color.R = (byte)MathHelper.Clamp(this.color.R + flashSpeed, 0f, 255f);
                    }
                    // Counts the cross display time down.
                    if (this.showCross > TimeSpan.Zero)
                    {
                        this.showCross -= gameTime.ElapsedGameTime;
                    }
                }
            }

            /// <summary>
            /// Drops the tinted channels to 100, but only when the square is pure white. Calls made
            /// mid-fade just keep flashing switched on.
            /// </summary>
            public void flash()
            {
                flashing = true;
                if (this.color == Color.White)
                {
                    if (colorChannel != 0) this.color.G = 100;
                    if (colorChannel != 1) this.color.B = 100;
                    if (colorChannel != 2) this.color.R = 100;
                }
            }

            /// <summary>
            /// Drawing priority: a flip uses the squeezed areaToDraw; a mistaken picture square
            /// shows the cracked texture; a shaking square draws at layer 0.8, in front; in
            /// colourblind mode a highlighted square uses the alternate texture. The cross and any
            /// count number are then drawn slightly in front.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch)
            {
                // While the width is below full, the square is drawn into the rectangle, with no
                // scale, so the squeeze shows.
                if(flipTile || areaToDraw.Width < image.Width)
                    spriteBatch.Draw(
                        image,
                        areaToDraw,
                        null,
                        color,
                        rotation,
                        origin,
                        SpriteEffects.None,
                        layer);
                else if(clickedOn && this.partOfImage)
                    spriteBatch.Draw(
                    crackedImage,
                    this.loc + this.shakeBy,
                    null,
                    this.color,
                    this.rotation,
                    this.origin,
                    this.scale,
                    SpriteEffects.None,
                    layer);
                else if (isShaking)
                      spriteBatch.Draw(
                    image,
                    this.loc + this.shakeBy,
                    null,
                    this.color,
                    this.rotation,
                    this.origin,
                    this.scale,
                    SpriteEffects.None, 0.8f);
                else
                {
                    if (Global.awardments.colorBlindMode && isHighlighted()) spriteBatch.Draw(this.colorblindImage, loc + shakeBy, null, color, rotation, origin, scale, SpriteEffects.None, layer);
                    else
                        spriteBatch.Draw(
                    image,
                    this.loc + this.shakeBy,
                    null,
                    this.color,
                    this.rotation,
                    this.origin,
                    this.scale,
                    SpriteEffects.None,
                    layer);
                }
                // The cross sits just in front of the square's own layer.
                if (this.showCross>TimeSpan.Zero)
                    {         
                        spriteBatch.Draw(cross, loc, null, Color.White, 0f, origin, this.scale, SpriteEffects.None, layer - 0.0001f);
                    }
                // Normal Drawing
                if (this.showNumber && !this.flipTile)
                {

                    // Numbers are white on removed non-picture squares and on
                    // colourblind-highlighted squares, black everywhere else.
                    if ((this.isRemoved() && !this.partOfImage) || (Global.awardments.colorBlindMode && isHighlighted() && !this.clickedOn))
                        spriteBatch.DrawString(Global.Font_Numbers, this.number.ToString(), this.loc, Color.White, 0f, this.numberStringSize / 2, this.numberScale, SpriteEffects.None, layer - 0.0002f);
                    else spriteBatch.DrawString(Global.Font_Numbers, this.number.ToString(), this.loc, Color.Black, 0f, this.numberStringSize / 2, this.numberScale, SpriteEffects.None, layer - 0.0002f);
                }
            }
    
            /// <summary>
            /// Only sets the flag; Update performs the grow-in.
            /// </summary>
            public void Start() { this.start = true; }

            public bool hasStarted() { return this.start; }

            public bool isReady() { return this.ready; }
            #endregion Functions
        }

        /// <summary>
        /// Pointer over the grid in render-target coordinates. The stick moves it freely within
        /// playArea; a d-pad press moves it one cursor-image size; with no input it snaps to the
        /// centre of the square it lies over. Its scale flips between 1 and 0.9 every 500 ms.
        /// </summary>
        class Cursor
        {
            #region Variables
            Texture2D image;
            Vector2 loc;
            Vector2 origin;
            Grid grid;
            Color color = Color.Blue;
            float layer = 1f;
            float scale = 1f;

            /// <summary>
            /// Countdown for the 500 ms scale blink.
            /// </summary>
            TimeSpan pulsate = new TimeSpan(0, 0, 0, 0, 500);
            #endregion Variables

            #region Functions
            /// <summary>
            /// Starts on square (0,0)'s centre; the cursor texture is drawn about its own centre.
            /// </summary>
            public Cursor(Vector2 startLoc, Grid gridIn)
            {
                this.grid = gridIn;
                this.loc = startLoc;
                this.image = Global.Content.Load<Texture2D>("Images\\Cursor");
                this.origin = new Vector2(this.image.Width / 2, this.image.Height / 2);
            }

            /// <summary>
            /// Can return null if the location lies outside every square; the snapping in Update
            /// normally keeps it on one.
            /// </summary>
            public Square getSelection()
            {
                return grid.getSelection(loc);
            }

            public void Draw(SpriteBatch spriteBatch)
            {
                spriteBatch.Draw(image, loc, null, color, 0, origin, scale, SpriteEffects.None, 0.5f);
            }

            /// <summary>
            /// Base stick speed, before the player's speed setting is added.
            /// </summary>
            float speed = 0.5f;

            public void Update(GameTime gameTime)
            {
                // Clicking the left stick cycles the stored speed setting 0, 1, 2, 0.
                if (Global.controller.LS_Pressed())
                {
                    Global.awardments.speed++;
                    if(Global.awardments.speed == 3)
                        Global.awardments.speed = 0;
                }
                
                if (Global.controller.getLeftThumbstick() != Vector2.Zero)
                {
                    // The speed setting adds 0.25 per step, giving multipliers of 0.5, 0.75 and
                    // 1.0 on the stick's deflection.
                    float newSpeed = speed + (0.25f * Global.awardments.speed);
                    loc.X = MathHelper.Clamp(loc.X + Global.controller.getLeftThumbstick().X * newSpeed, this.grid.playArea.Left, this.grid.playArea.Right - image.Width);
                    // Stick Y is positive upward while screen Y grows downward, hence the
                    // subtraction.
                    loc.Y = MathHelper.Clamp(loc.Y - Global.controller.getLeftThumbstick().Y * newSpeed, this.grid.playArea.Top, this.grid.playArea.Bottom - image.Height);
                }
                else if (Global.controller.Menu_Up_Pressed(gameTime))
                {
                    // D-pad moves are skipped whenever the stick is off-centre, because the stick
                    // branch is checked first.
                    loc.Y = MathHelper.Clamp(loc.Y - image.Height, this.grid.playArea.Top, (grid.playArea.Bottom - image.Height));
                }
                else if (Global.controller.Menu_Down_Pressed(gameTime))
                {
                    loc.Y = MathHelper.Clamp(loc.Y + image.Height, this.grid.playArea.Top, (grid.playArea.Bottom - image.Height));
                }
                else if (Global.controller.Menu_Left_Pressed(gameTime))
                {
                    loc.X = MathHelper.Clamp(loc.X - image.Width, this.grid.playArea.Left, (grid.playArea.Right- image.Width));
                }
                else if (Global.controller.Menu_Right_Pressed(gameTime))
                {
                    loc.X = MathHelper.Clamp(loc.X + image.Width, this.grid.playArea.Left, (grid.playArea.Right - image.Width));
                }
                else
                {
                    // With no input, the cursor snaps to the centre of the square it covers, so
                    // stick movement ends aligned to the grid.
                    Square toSelect = this.grid.getSelection(this.loc);
                    if (toSelect != null)
                    {
                        loc = toSelect.getLoc();
                    }
                }
                // Toggles the scale between 1 and 0.9 every 500 ms.
                pulsate -= gameTime.ElapsedGameTime;
                if (this.pulsate <= TimeSpan.Zero)
                {
                    pulsate = new TimeSpan(0, 0, 0, 0, 500);
                    if (scale == 1f) scale = 0.9f;
                    else scale = 1f;
                }
            }
            #endregion Functions
        }

        /// <summary>
        /// Holds flying debris and sparks in screen space, using the offset and scale given by
        /// Grid.setPlayArea. Particles move under gravity and are dropped once below
        /// bottomOfScreen.
        /// </summary>
        class DiscardedSquareManager
        {
            #region Variables
            /// <summary>
            /// Updated and drawn by the Grid in every state.
            /// </summary>
            List<Discarded> discardedSquares = new List<Discarded>();
            /// <summary>
            /// Back-buffer height; particles below it are removed.
            /// </summary>
            int bottomOfScreen;
            Texture2D spark;
            /// <summary>
            /// Screen position of the grid image's top-left, used to turn square positions into
            /// screen positions.
            /// </summary>
            Vector2 topLeft;
            float scale;
            bool sparksShown = false;
            /// <summary>
            /// Spark palette; the constructor sets every entry's alpha to 200.
            /// </summary>
            Color[] colors = new Color[] { Color.Red, Color.Blue, Color.Green, Color.Yellow, Color.White, Color.Violet, Color.Turquoise, Color.Lime, Color.LightPink, Color.LightCoral, Color.Khaki, Color.Indigo, Color.HotPink, Color.Gray, Color.Gold, Color.Firebrick, Color.DeepSkyBlue, Color.Crimson, Color.CornflowerBlue, Color.Chocolate, Color.BurlyWood, Color.Aquamarine, Color.Aqua, Color.YellowGreen, Color.Tomato, Color.Thistle, Color.SteelBlue, Color.SpringGreen };
            #endregion Variables
            #region Functions
            public DiscardedSquareManager()
            {
                spark = Global.Content.Load<Texture2D>("Images\\spark");
                // Color is a struct, so each array element is changed in place.
                for (int i = 0; i < this.colors.Length; i++) this.colors[i].A = 200;
            }

            /// <summary>
            /// Moves every particle, then drops those that have fallen past the bottom of the
            /// screen.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                foreach(Discarded d in discardedSquares)
                {
                    d.Update(gameTime);
                }
                // Removal is by index while counting up, with the count re-read on every pass.
                for (int i = 0; i < discardedSquares.Count; i++ )
                {
                    if (discardedSquares[i].isComplete(bottomOfScreen))
                        discardedSquares.Remove(discardedSquares[i]);
                }

                // Dispose of old content
                if (this.sparksShown && this.discardedSquares.Count == 0)
                {
                    // Once every spark and piece is gone, runs a garbage collection and clears the
                    // flag so it is not repeated.
                    GC.Collect();
                    this.sparksShown = false;
                }
            }

            public void Draw(SpriteBatch spriteBatch)
            {
                foreach (Discarded d in discardedSquares)
                {
                    d.Draw(spriteBatch);
                }
            }
            /// <summary>
            /// Must be called before any particle spawns; until then topLeft and scale are zero.
            /// </summary>
            public void setBase(int baseIn, Vector2 topLeftIn, float scaleIn)
            {
                bottomOfScreen = baseIn;
                this.topLeft = topLeftIn;
                this.scale = scaleIn;
            }

            /// <summary>
            /// Maps a square's render-target position to the screen (topLeft + position × scale).
            /// It then throws four copies of the square from its corners and adds 21 coloured
            /// sparks. Left pieces get x speeds −6 to −4, right pieces 3 to 5, and all get upward
            /// speeds of −25 to −16, since Next's upper bound is exclusive.
            /// </summary>
            public void AddSquares(Vector2 pos, Texture2D image, Color color)
            {
                pos *= this.scale;
                // Each corner is offset by half the texture size times the scale, so the pieces
                // start around the square's on-screen centre.
                discardedSquares.Add(new Discarded(new Square(image, topLeft + pos + new Vector2(-image.Bounds.Width, -image.Bounds.Height) * scale / 2, color), new Vector2(Global.rand.Next(-6, -3), Global.rand.Next(-25, -15)), Global.rand.Next(-5, -1), scale));
                discardedSquares.Add(new Discarded(new Square(image, topLeft + pos + new Vector2(image.Bounds.Width, -image.Bounds.Height) * scale / 2, color), new Vector2(Global.rand.Next(3, 6), Global.rand.Next(-25, -15)), Global.rand.Next(1, 5), scale));
                discardedSquares.Add(new Discarded(new Square(image, topLeft + pos + new Vector2(-image.Bounds.Width, image.Bounds.Height) * scale / 2, color), new Vector2(Global.rand.Next(-6, -3), Global.rand.Next(-25, -15)), Global.rand.Next(-5, -1), scale));
                discardedSquares.Add(new Discarded(new Square(image, topLeft + pos + new Vector2(image.Bounds.Width, image.Bounds.Height) * scale / 2, color), new Vector2(Global.rand.Next(3, 6), Global.rand.Next(-25, -15)), Global.rand.Next(1, 5), scale));
                for (int i = 0; i < 21; i++)
                {
                    // A random spark size, capped at the grid's on-screen scale.
                    float pScale = (float)Global.rand.NextDouble();
                    if (pScale > scale) pScale = scale;


                    discardedSquares.Add(new Discarded(spark, topLeft + pos, new Vector2(Global.rand.Next(-10, 10), Global.rand.Next(-30, -15)), colors[Global.rand.Next(colors.Length)], Global.rand.Next(-10, 10), pScale, scale));
                }
                // Marks that sparks were shown, so Update collects garbage once all particles are
                // gone.
                this.sparksShown = true;
            }

            /// <summary>
            /// Spark-only burst used when a picture square pulses after completion.
            /// </summary>
            public void AddStars(Vector2 pos)
            {
                for (int i = 0; i < 21; i++)
                {
                    float pScale = (float)Global.rand.NextDouble();
                    if (pScale > scale) pScale = scale;
                    discardedSquares.Add(new Discarded(spark, topLeft + pos, new Vector2(Global.rand.Next(-10, 10), Global.rand.Next(-30, -15)), colors[Global.rand.Next(colors.Length)], Global.rand.Next(-10, 10), pScale, scale));
                }
                this.sparksShown = true;
            }
            #endregion Functions
        }

        /// <summary>
        /// One projectile: each update adds its velocity to its position, gravity adds 1 to the
        /// vertical velocity, and it spins by a fixed number of degrees per update. Launched at
        /// −20, it climbs 20 + 19 + … + 1 = 210 pixels before falling.
        /// </summary>
        class Discarded
        {
            #region Variables
            /// <summary>
            /// Added to the vertical velocity every update.
            /// </summary>
            const int GRAVITY = 1;
            Vector2 power;
            Vector2 currentLoc;
            Vector2 origin;
            Texture2D image;
            float rotation;
            float scale;
            Color color;

            float currentRotation = 0;
            #endregion Variables

            #region Functions
            /// <summary>
            /// Debris piece: takes the square's texture, position and colour and draws it at the
            /// grid's on-screen scale.
            /// </summary>
            public Discarded(Square squareIn, Vector2 powerIn, float rotationIn, float scaleIn)
            {
                this.image = squareIn.getTexture();
                this.scale = scaleIn;
                this.origin = new Vector2(this.image.Width / 2, this.image.Height / 2);
                this.currentLoc = squareIn.getLoc();
                this.color = squareIn.getColor();
                this.power = powerIn;
                this.rotation = rotationIn;
            }

            /// <summary>
            /// Spark: its own random scale decides its size.
            /// </summary>
            public Discarded(Texture2D imageIn, Vector2 startLoc, Vector2 powerIn, Color colorIn, float rotationIn, float scaleIn, float overallScale)
            {
                this.image = imageIn;
                this.scale = scaleIn;
                this.origin = new Vector2(this.image.Width / 2, this.image.Height / 2);
                this.currentLoc = startLoc;
                this.color = colorIn;
                this.power = powerIn;
                this.rotation = rotationIn;
            }

            public void Draw(SpriteBatch spriteBatch)
            {
                spriteBatch.Draw(this.image, this.currentLoc, null, color, currentRotation, origin, this.scale, SpriteEffects.None, 0.4f);
            }

            public void Update(GameTime gameTime)
            {
                // The rotation field is a per-update step in degrees, turned into radians here.
                this.currentRotation += MathHelper.ToRadians(this.rotation);
                this.currentLoc += this.power;
                // Velocity changes after the move, so the first step uses the launch velocity
                // unchanged.
                this.power.Y = this.power.Y + GRAVITY; //Larger this number the faster
            }

            /// <summary>
            /// Compared with the back-buffer height given in setBase.
            /// </summary>
            public bool isComplete(int bottomOfScreen)
            {
                return (this.currentLoc.Y > bottomOfScreen);
            }
            #endregion Functions
        }

        /// <summary>
        /// Right-hand panel with the clock, the minimap, the avatar and an RB hint. It also holds
        /// the mistake count and elapsed time that the Grid reads at results time. The minimap does
        /// not exist until setMiniMap runs, so drawing and minimap calls need that done first.
        /// </summary>
        class HUD
        {
            Texture2D hudBackground;
            Texture2D hudBackgroundSmall;
            MiniMap miniMap;
            int mistakesMade = 0;
            TimeSpan timeTaken = new TimeSpan();
            /// <summary>
            /// Picks the large background with minimap and avatar, or the small one.
            /// </summary>
            bool fullHUD = true;
            Avatar avatar;
            Texture2D AvatarSilhouette;
            /// <summary>
            /// Controls whether Update adds time to the clock. GameScreen sets it each frame from
            /// the grid state.
            /// </summary>
            bool started = false;
            Texture2D RB;
            /// <summary>
            /// Set by an RB press and cleared once both A and X are released; it greys out the RB
            /// hint until then.
            /// </summary>
            bool RBPressed = false;

            public HUD(Texture2D backgroundIn, Texture2D backgroundInSmall, Avatar avatarIn)
            {
                this.hudBackground = backgroundIn;
                this.hudBackgroundSmall = backgroundInSmall;
                this.avatar = avatarIn;
                AvatarSilhouette = Global.Content.Load<Texture2D>("Images\\AvatarSilhouette");
                RB = Global.Content.Load<Texture2D>("Images\\Buttons\\RB");
            }


            /// <summary>
            /// Renders the avatar and formats the clock, then draws the panel, minimap and avatar
            /// at layers 0.5 and 0.49 and the text at 0.48. The RB button is white while A or X is
            /// held during play and RB has not yet been pressed in that hold, hinting that RB
            /// cancels the drag; otherwise it is grey.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch)
            {
                // The avatar is rendered before its texture is drawn below.
                avatar.Render();
                //break up time
                String toDraw = Picbox.formatTime(timeTaken);

                Vector2 sizeOfText = Global.Font_Numbers.MeasureString(toDraw);
                if (fullHUD)
                {
                    spriteBatch.Draw(hudBackground, new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Top), null, Color.White, 0f, new Vector2(hudBackground.Width, 0), 1f, SpriteEffects.None, 0.5f);
                    spriteBatch.Draw(miniMap.getMap(), new Rectangle(Picbox.TileSafeZone.Right - 150, 175, 100, 100), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.49f);
                    spriteBatch.Draw(avatar.getTexture(), new Vector2(Picbox.TileSafeZone.Right - 100, 355), null, Color.White, 0, new Vector2(avatar.getTexture().Width / 2, avatar.getTexture().Height / 2), 1f, SpriteEffects.None, 0.49f);
                }
                else    spriteBatch.Draw(hudBackgroundSmall, new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Top), null, Color.White, 0f, new Vector2(hudBackgroundSmall.Width, 0), 1f, SpriteEffects.None, 0.5f);
                // The clock text is right-aligned 35 pixels in from the safe zone's right edge.
                spriteBatch.DrawString(Global.Font_Numbers, toDraw, new Vector2(Picbox.TileSafeZone.Right, Picbox.TileSafeZone.Top), Color.White, 0f, new Vector2(sizeOfText.X + 35, -12), 1f, SpriteEffects.None, 0.48f);

                //Draw RB button
                if ((Global.controller.A_Held() ||Global.controller.X_Held()) && !this.RBPressed && started)
                    spriteBatch.Draw(RB, new Vector2(Picbox.TileSafeZone.Right, 480), null, Color.White, 0f, new Vector2(RB.Width + 18, 0), 1f, SpriteEffects.None, 0.48f);
                else spriteBatch.Draw(RB, new Vector2(Picbox.TileSafeZone.Right, 480), null, Color.DarkGray, 0f, new Vector2(RB.Width + 18, 0), 1f, SpriteEffects.None, 0.48f);
            }

            public int getMistakes() { return mistakesMade; }

            /// <summary>
            /// Starting and stopping only flip the flag; the time itself accumulates in Update.
            /// </summary>
            public void start()
            {
                if (!started) started = true;
            }

            public void stop() { if (started) started = false; }

            public void RenderMiniMap() { miniMap.RenderMap(); }

            public Texture2D getMiniMap() { return miniMap.getMap(); }

            public Texture2D getBackground() { return miniMap.getBackground(); }

            public string getTime() { return timeTaken.ToString(); }

            public TimeSpan getActualTime() { return timeTaken; }

            /// <summary>
            /// True only on the first call, which renders the minimap; see MiniMap.firstRender.
            /// </summary>
            public bool FirstMiniMapRender() { return miniMap.firstRender(); }

            /// <summary>
            /// Penalty path used by MarkForRemoval on a mistaken strike. It adds the time, counts a
            /// mistake, shows "+30 Sec" whatever the amount, and makes the avatar sad.
            /// </summary>
            public void AddToTime(TimeSpan toAdd)
            {
                this.timeTaken += toAdd;
                mistakesMade++;
                Global.messages.addMessage("+30 Sec", false, Color.Red, false);
                avatar.mood_Sad();
            }

            public void Avatar_Happy()
            {
                avatar.mood_Happy();
            }

            /// <summary>
            /// Shares the grid's own square array with the minimap, so its renders read live state.
            /// </summary>
            public void setMiniMap(Grid grid)
            {
                miniMap = new MiniMap(grid.getGrid(), grid.gridSize, Global.GraphicsDevice);
            }
            public void Update(GameTime gameTime)
            {
                // Adds frame time only while started.
                if (this.started) timeTaken += gameTime.ElapsedGameTime;
                this.avatar.Update(gameTime);
                // Clears the RB-pressed flag once neither A nor X is held.
                if (!Global.controller.A_Held() && !Global.controller.X_Held() && this.RBPressed) this.RBPressed = false;
                if (Global.controller.RB_Pressed()) this.RBPressed = true;
            }
            //Get the area that the HUD covers
            public Rectangle getArea() { return new Rectangle(Picbox.TileSafeZone.Right - hudBackground.Width, Picbox.TileSafeZone.Top, hudBackground.Width, hudBackground.Height); }

         
        }

        /// <summary>
        /// Handles A-drags. toBeRemoved collects squares in one straight line from the first; on
        /// release they move to beingRemoved and are removed one every 150 ms with rising pitch.
        /// Hitting a picture square ends that sequence with a 30-second penalty. RB while A is held
        /// cancels the pending line.
        /// </summary>
        class MarkForRemoval
        {
            private enum Direction { None, Left, Right, Up, Down }
            /// <summary>
            /// Squares still being collected during an A hold.
            /// </summary>
            List<Square> toBeRemoved = new List<Square>();
            /// <summary>
            /// Squares waiting to be removed one at a time after A is released.
            /// </summary>
            List<Square> beingRemoved = new List<Square>();
            TimeSpan timeBetweenRemovals;
            HUD hud;
            /// <summary>
            /// Gap between removals in a released batch.
            /// </summary>
            TimeSpan defaultTimeBetweenRemovals = new TimeSpan(0, 0, 0, 0, 150); //Lower = Faster
            TimeSpan timeBetweenFlashes = new TimeSpan();
            float pitch = 0f;
            SoundEffect click;
            Direction currentDirection = Direction.None;
            Square[,] grid;
            int gridSize;
            SoundEffect clear;
            /// <summary>
            /// Set by an RB cancel; it blocks new additions until A is released.
            /// </summary>
            bool cleared = false;

            public MarkForRemoval(HUD hudIn, Square[,] gridIn, int gridSizeIn, SoundEffect clickIn, SoundEffect clearIn)
            {
                this.gridSize = gridSizeIn;
                this.grid = gridIn;
                this.hud = hudIn;
                this.timeBetweenRemovals = new TimeSpan();
                this.click = clickIn;
                this.clear = clearIn;
            }

            /// <summary>
            /// Drops the pending line but keeps the batch already being removed.
            /// </summary>
            public void clearList()
            {
                this.toBeRemoved.Clear();
                this.cleared = true;
                this.currentDirection = Direction.None;
            }

            /// <summary>
            /// True for squares in either the pending or the removal list. Grid uses it to block
            /// X-highlighting on them.
            /// </summary>
            public bool isBeingRemoved(Square s)
            {
                if (this.beingRemoved.Contains(s)) return true;
                else if (this.toBeRemoved.Contains(s)) return true;
                else return false;
            }

            /// <summary>
            /// In order: RB cancel, then the release handoff, then timed removals, then flashing,
            /// then keeping queued squares shaking.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                // RB while A is held cancels the pending line and plays the clear sound.
                if (Global.controller.RB_Pressed() && Global.controller.A_Held())
                {
                    clearList();
                    clear.Play();
                }
                // Releasing A after a cancel only re-arms adding; nothing is removed.
                if (!Global.controller.A_Held() && cleared)
                    cleared = false;
                else if (!Global.controller.A_Held() && toBeRemoved.Count > 0)
                {
                    // The released line is appended after any squares still being removed from an
                    // earlier batch.
                    for (int count = 0; count < toBeRemoved.Count; count++)
                    {
                        beingRemoved.Add(toBeRemoved[count]);
                    }
                    currentDirection = Direction.None;
                    // A batch of one starts at a random pitch between 0 and 1; longer batches keep
                    // the current pitch.
                    if (this.beingRemoved.Count == 1) this.pitch = (float)Global.rand.NextDouble();
                    // Stays true if no picture square survives the filter below, in which case the
                    // avatar is made happy.
                    bool missed = true;
                    // Drops squares that are highlighted or already removed, and notes whether a
                    // picture square remains.
                    for (int count = 0; count < this.beingRemoved.Count; count++)
                    {
                        if (beingRemoved[count].isHighlighted() || beingRemoved[count].isRemoved())
                        {
                            beingRemoved.Remove(beingRemoved[count]);
                        }
                        else if (beingRemoved[count].isPartOfImage())
                        {
                            missed = false;
                        }
                    }
                    if (missed) hud.Avatar_Happy();
                    toBeRemoved.Clear();
                }
                // The removal timer starts at zero, so the first square goes at once and the rest
                // follow every 150 ms.
                if (beingRemoved.Count > 0)
                {
                    this.timeBetweenRemovals -= gameTime.ElapsedGameTime;
                    if (this.timeBetweenRemovals <= TimeSpan.Zero)
                    {
                        // Removes the front square; true means a picture square was struck.
                        bool mistakeMade = beingRemoved[0].removeFromGrid(this.pitch);
                        // Pitch rises 0.05 per square. From 0, the 21st square reaches 1.0, where
                        // removeFromGrid caps it.
                        this.pitch += 0.05f;
                        beingRemoved.RemoveAt(0);
                        // Pitch resets to 0 once the batch is empty.
                        if (this.beingRemoved.Count != 0)
                            this.timeBetweenRemovals = this.defaultTimeBetweenRemovals;
                        else
                        {
                            this.pitch = 0f;
                        }
                        // A mistake adds a 30-second penalty and drops the rest of the batch. Any
                        // other outcome refreshes the minimap.
                        if (mistakeMade)
                        {
                            hud.AddToTime(new TimeSpan(0, 0, 0, 30));
                            beingRemoved.Clear();
                        }
                        else hud.RenderMiniMap();
                    }
                }
                // While anything is queued, every square in both lists flashes every 300 ms.
                if (this.toBeRemoved.Count > 0 || this.beingRemoved.Count > 0)
                {
                    this.timeBetweenFlashes -= gameTime.ElapsedGameTime;
                    if (this.timeBetweenFlashes <= TimeSpan.Zero)
                    {
                        foreach (Square s in toBeRemoved) s.flash();
                        foreach (Square s in beingRemoved) s.flash();
                        this.timeBetweenFlashes = new TimeSpan(0, 0, 0, 0, 300);
                    }
                }
                else if (this.timeBetweenFlashes != TimeSpan.Zero)
                {
                    // Resetting to zero makes the next batch flash at once.
                    this.timeBetweenFlashes = TimeSpan.Zero;
                }
                // Keeps the pending line shaking while it is built.
                foreach (Square s in toBeRemoved)
                    s.markedForRemoval();

            }
            /// <summary>
            /// Called every frame while A is held, with the square under the cursor. The first
            /// square must be free; the second fixes a direction; later calls only extend the line.
            /// A new square must be neither highlighted, removed nor already queued.
            /// </summary>
            public void addToList(Square toAdd)
            {
                if (!this.cleared && !this.toBeRemoved.Contains(toAdd))
                {
                    // Starting a line requires a square that is not highlighted, removed or
                    // already in a removal batch.
                    if (this.toBeRemoved.Count == 0 && !toAdd.isHighlighted() && !toAdd.isRemoved() && !this.beingRemoved.Contains(toAdd))
                    {
                        this.toBeRemoved.Add(toAdd);
                        this.click.Play(0.3f, 0f, 0f);
                    }
                    else if (this.currentDirection == Direction.None && this.toBeRemoved.Count != 0)
                    {
                        // Direction comes from pixel positions relative to the first square. Any
                        // change in X wins over Y, so a diagonal step locks a horizontal line.
                        if (toAdd.getLoc().X > this.toBeRemoved[0].getLoc().X)
                            this.currentDirection = Direction.Right;
                        else if (toAdd.getLoc().X < this.toBeRemoved[0].getLoc().X)
                            this.currentDirection = Direction.Left;
                        else if (toAdd.getLoc().Y < this.toBeRemoved[0].getLoc().Y)
                            this.currentDirection = Direction.Up;
                        else if (toAdd.getLoc().Y > this.toBeRemoved[0].getLoc().Y)
                            this.currentDirection = Direction.Down;
                        // Projects the cursor's square onto the line through the last added
                        // square; see workOutNextSquare.
                        toAdd = this.workOutNextSquare(this.currentDirection, toAdd);
                        if (!this.toBeRemoved.Contains(toAdd) && !toAdd.isHighlighted() && !toAdd.isRemoved() && !this.beingRemoved.Contains(toAdd))
                        {
                            this.toBeRemoved.Add(toAdd);
                            this.click.Play(0.3f, 0f, 0f);
                        }
                    }
                    else if (this.currentDirection != Direction.None && !this.cleared)
                    {
                        // Returns null unless the cursor has moved further in the locked
                        // direction, so moving back adds nothing.
                        toAdd = this.workOutNextSquare(this.currentDirection, toAdd);
                        if (toAdd != null && !this.beingRemoved.Contains(toAdd))
                        {
                            if (!this.toBeRemoved.Contains(toAdd) && !toAdd.isHighlighted() && !toAdd.isRemoved())
                            {
                                this.toBeRemoved.Add(toAdd);
                                this.click.Play(0.3f, 0f, 0f);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the square at the cursor's column on the last added square's row (left or
            /// right), or at the cursor's row on its column (up or down). The cursor must be
            /// strictly beyond the last added square. With Right locked, last (3,5) and cursor on
            /// (4,6), it returns (4,5).
            /// </summary>
            private Square workOutNextSquare(Direction currentDirection, Square selectedSquare)
            {
                if (currentDirection == Direction.Left && selectedSquare.getGridPos().X < this.toBeRemoved[this.toBeRemoved.Count - 1].getGridPos().X)
                    return this.grid[(int)selectedSquare.getGridPos().X, (int)this.toBeRemoved[this.toBeRemoved.Count - 1].getGridPos().Y];
                else if (currentDirection == Direction.Right && selectedSquare.getGridPos().X > this.toBeRemoved[this.toBeRemoved.Count - 1].getGridPos().X)
                    return this.grid[(int)selectedSquare.getGridPos().X, (int)this.toBeRemoved[this.toBeRemoved.Count - 1].getGridPos().Y];
                else if (currentDirection == Direction.Up && selectedSquare.getGridPos().Y < this.toBeRemoved[this.toBeRemoved.Count - 1].getGridPos().Y)
                    return this.grid[(int)this.toBeRemoved[this.toBeRemoved.Count - 1].getGridPos().X, (int)selectedSquare.getGridPos().Y];
                else if (currentDirection == Direction.Down && selectedSquare.getGridPos().Y > this.toBeRemoved[this.toBeRemoved.Count - 1].getGridPos().Y)
                    return this.grid[(int)this.toBeRemoved[this.toBeRemoved.Count - 1].getGridPos().X, (int)selectedSquare.getGridPos().Y];
                else
                    return null;
            }
        }

        /// <summary>
        /// Handles Y-drags. Squares along one straight line get the numbers 1, 2, 3 … so a run can
        /// be counted. Releasing Y hides every number and resets the line.
        /// </summary>
        class Counter
        {
            private enum Direction { None, Left, Right, Up, Down }
            List<Square> hasBeenCounted = new List<Square>();
            SoundEffect click;
            Direction currentDirection = Direction.None;
            Square[,] grid;
            int gridSize;
            /// <summary>
            /// Last number handed out; squares that already show a number are not renumbered.
            /// </summary>
            int currentBlocks = 0;

            public Counter(Square[,] gridIn, int gridSizeIn, SoundEffect clickIn)
            {
                this.click = clickIn;
                this.gridSize = gridSizeIn;
                this.grid = gridIn;
            }

            /// <summary>
            /// Clears the line only once Y is released and something was counted.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                if (!Global.controller.Y_Held() && this.hasBeenCounted.Count != 0)
                {
                    foreach (Square s in this.hasBeenCounted)
                        s.hideNumber();
                    this.hasBeenCounted.Clear();
                    this.currentDirection = Direction.None;
                    this.currentBlocks = 0;
                }
            }

            /// <summary>
            /// Called every frame while Y is held. Unlike removal, the first square is counted
            /// whatever its state. The call that fixes the direction also goes on, in the same
            /// call, to add the projected square.
            /// </summary>
            public void countBlock(Square blockIn)
            {
                if (!this.hasBeenCounted.Contains(blockIn))
                {
                    if (this.hasBeenCounted.Count == 0)
                    {
                        this.hasBeenCounted.Add(blockIn);
                        this.addNumberToBlock(blockIn);
                        this.click.Play(0.3f, -1f, 0f);
                    }
                    else if (this.currentDirection == Direction.None && this.hasBeenCounted.Count != 0)
                    {
                        // As in removal, any X difference wins over Y when the direction is
                        // chosen.
                        if (blockIn.getLoc().X > this.hasBeenCounted[0].getLoc().X)
                            this.currentDirection = Direction.Right;
                        else if (blockIn.getLoc().X < this.hasBeenCounted[0].getLoc().X)
                            this.currentDirection = Direction.Left;
                        else if (blockIn.getLoc().Y < this.hasBeenCounted[0].getLoc().Y)
                            this.currentDirection = Direction.Up;
                        else if (blockIn.getLoc().Y > this.hasBeenCounted[0].getLoc().Y)
                            this.currentDirection = Direction.Down;
                    }
                    if (this.currentDirection != Direction.None)
                    {
                        // Returns null when the cursor is not further along the locked direction
                        // than the last counted square.
                        blockIn = this.workOutNextSquare(this.currentDirection, blockIn);
                        if (blockIn != null)
                        {
                            this.addNumberToBlock(blockIn);
                            this.hasBeenCounted.Add(blockIn);
                            this.click.Play(0.3f, -1f, 0f);
                        }
                    }
                }

            }

            /// <summary>
            /// Hands out the next number only if the square is not already showing one.
            /// </summary>
            private void addNumberToBlock(Square s)
            {
                if (s != null)
                {
                    if (!s.hasNumber())
                    {
                        this.currentBlocks++;
                        s.displayNumber(this.currentBlocks);
                    }
                }
            }

            /// <summary>
            /// Same projection as MarkForRemoval.workOutNextSquare, measured from the last counted
            /// square.
            /// </summary>
            private Square workOutNextSquare(Direction currentDirection, Square selectedSquare)
            {
                if (currentDirection == Direction.Left && selectedSquare.getGridPos().X < this.hasBeenCounted[this.hasBeenCounted.Count - 1].getGridPos().X)
                    return this.grid[(int)selectedSquare.getGridPos().X, (int)this.hasBeenCounted[this.hasBeenCounted.Count - 1].getGridPos().Y];
                else if (currentDirection == Direction.Right && selectedSquare.getGridPos().X > this.hasBeenCounted[this.hasBeenCounted.Count - 1].getGridPos().X)
                    return this.grid[(int)selectedSquare.getGridPos().X, (int)this.hasBeenCounted[this.hasBeenCounted.Count-1].getGridPos().Y];
                else if (currentDirection == Direction.Up && selectedSquare.getGridPos().Y < this.hasBeenCounted[this.hasBeenCounted.Count - 1].getGridPos().Y)
                    return this.grid[(int)this.hasBeenCounted[this.hasBeenCounted.Count - 1].getGridPos().X, (int)selectedSquare.getGridPos().Y];
                else if (currentDirection == Direction.Down && selectedSquare.getGridPos().Y > this.hasBeenCounted[this.hasBeenCounted.Count - 1].getGridPos().Y)
                    return this.grid[(int)this.hasBeenCounted[this.hasBeenCounted.Count - 1].getGridPos().X, (int)selectedSquare.getGridPos().Y];
                else
                    return null;
            }
        }

        /// <summary>
        /// Handles X-drags that toggle highlights. The first square toggles whatever its state.
        /// Later squares on the same straight line toggle only if their state differs from the
        /// first square's new state, so a drag either only highlights or only unhighlights. RB
        /// while X is held toggles the whole drag back.
        /// </summary>
        class HighlightBlocks
        {
            int gridSize;
            Square[,] grid;
            SoundEffect clear;
            private enum Direction { None, Left, Right, Up, Down };
            Direction currentDirection = Direction.None;
            /// <summary>
            /// Squares toggled in the current drag, in order; the first sets the drag's meaning.
            /// </summary>
            List<Square> hasBeenHighlighted = new List<Square>();
            /// <summary>
            /// Rises 0.005 per toggled square and resets when the drag ends.
            /// </summary>
            float pitch = 0f;
            /// <summary>
            /// Set by an RB undo; it blocks toggles until X is released.
            /// </summary>
            bool cleared = false;

            public HighlightBlocks(Square[,] gridIn, int gridSizeIn, SoundEffect clearIn)
            {
                this.grid = gridIn;
                this.gridSize = gridSizeIn;
                this.clear = clearIn;
            }

            /// <summary>
            /// Called every frame while X is held, with the square under the cursor.
            /// </summary>
            public void highlightBlock(Square blockIn)
            {
                if (!this.cleared && !this.hasBeenHighlighted.Contains(blockIn))
                {
                    // A removed square cannot start a drag.
                    if (this.hasBeenHighlighted.Count == 0 && !blockIn.isRemoved())
                    {
                        blockIn.highlight(this.pitch);
                        this.hasBeenHighlighted.Add(blockIn);
                        pitch += 0.005f;
                    }
                    else if (this.currentDirection == Direction.None && this.hasBeenHighlighted.Count != 0)
                    {
                        // As in removal, any X difference wins over Y when the direction is
                        // chosen.
                        if (blockIn.getLoc().X > this.hasBeenHighlighted[0].getLoc().X)
                            this.currentDirection = Direction.Right;
                        else if (blockIn.getLoc().X < this.hasBeenHighlighted[0].getLoc().X)
                            this.currentDirection = Direction.Left;
                        else if (blockIn.getLoc().Y < this.hasBeenHighlighted[0].getLoc().Y)
                            this.currentDirection = Direction.Up;
                        else if (blockIn.getLoc().Y > this.hasBeenHighlighted[0].getLoc().Y)
                            this.currentDirection = Direction.Down;
                    }
                    if (this.currentDirection != Direction.None)
                    {
                        blockIn = this.workOutNextSquare(this.currentDirection, blockIn);
                    }
                    // Example: the first square was unhighlighted, so it is now highlighted. A
                    // later square is toggled only while it is unhighlighted, so the drag never
                    // clears a highlight.
                    if (blockIn != null) if (!blockIn.isRemoved() && this.hasBeenHighlighted[0].isHighlighted() != blockIn.isHighlighted() && !this.hasBeenHighlighted.Contains(blockIn))
                        {
                            blockIn.highlight(this.pitch);
                            this.hasBeenHighlighted.Add(blockIn);
                            pitch += 0.005f;
                        }


                }

            }

            /// <summary>
            /// Releasing X ends the drag and clears the undo lock. RB while X is held toggles every
            /// square in this drag back and locks further toggles until release.
            /// </summary>
            public void Update()
            {
                if (!Global.controller.X_Held() && (this.hasBeenHighlighted.Count > 0 || this.cleared))
                {
                    this.hasBeenHighlighted.Clear();
                    this.cleared = false;
                    this.currentDirection = Direction.None;
                    this.pitch = 0f;
                }
                if (Global.controller.RB_Pressed() && Global.controller.X_Held())
                {
                    // Toggling again restores each square's state from before the drag. highlight
                    // skips removed squares.
                    foreach (Square s in hasBeenHighlighted) s.highlight(0f);
                    hasBeenHighlighted.Clear();
                    this.cleared = true;
                    clear.Play();
                    currentDirection = Direction.None;
                    pitch = 0f;
                }
            }

            /// <summary>
            /// Same projection as the other drag helpers, measured from the last toggled square.
            /// </summary>
            private Square workOutNextSquare(Direction currentDirection, Square selectedSquare)
            {
                if (currentDirection == Direction.Left && selectedSquare.getGridPos().X < this.hasBeenHighlighted[this.hasBeenHighlighted.Count - 1].getGridPos().X)
                    return this.grid[(int)selectedSquare.getGridPos().X, (int)this.hasBeenHighlighted[this.hasBeenHighlighted.Count - 1].getGridPos().Y];
                else if (currentDirection == Direction.Right && selectedSquare.getGridPos().X > this.hasBeenHighlighted[this.hasBeenHighlighted.Count - 1].getGridPos().X)
                    return this.grid[(int)selectedSquare.getGridPos().X, (int)this.hasBeenHighlighted[this.hasBeenHighlighted.Count - 1].getGridPos().Y];
                else if (currentDirection == Direction.Up && selectedSquare.getGridPos().Y < this.hasBeenHighlighted[this.hasBeenHighlighted.Count - 1].getGridPos().Y)
                    return this.grid[(int)this.hasBeenHighlighted[this.hasBeenHighlighted.Count - 1].getGridPos().X, (int)selectedSquare.getGridPos().Y];
                else if (currentDirection == Direction.Down && selectedSquare.getGridPos().Y > this.hasBeenHighlighted[this.hasBeenHighlighted.Count - 1].getGridPos().Y)
                    return this.grid[(int)this.hasBeenHighlighted[this.hasBeenHighlighted.Count - 1].getGridPos().X, (int)selectedSquare.getGridPos().Y];
                else
                    return null;
            }
        }

        /// <summary>
        /// One pop-up banner, rendered once into its own render target. It zooms in from scale 0
        /// while spinning, holds for 750 ms with a thud and a short shake, then waits for a close
        /// prompt. After that it fades while growing and reports complete once its alpha reaches 0.
        /// </summary>
        class MessageToDisplay
        {
            GraphicsDevice GraphicsDevice;
            SpriteBatch spriteBatch;
            float rotation;
            float scale;
            Vector2 posToDraw;
            Vector2 origin;
            Color color;
            RenderTarget2D toDraw;
            Texture2D messageBackground;
            SoundEffect thud;
            bool messageDisplaying;
            bool thudPlayed;
            /// <summary>
            /// True once the message may fade: preset for messages that need no prompt, set by
            /// closeMessage otherwise.
            /// </summary>
            bool promptRecieved;
            Vector2 textSize;

            /// <summary>
            /// Hold time after the zoom-in, before any fade can start.
            /// </summary>
            TimeSpan timeToDisplay = new TimeSpan(0, 0, 0, 0, 750);
            float rotationSpeed = 30f;
            float scaleSpeed = 0.05f;
            string currentString = "";
            bool complete = false;

            /// <summary>
            /// Minimum gap between shake offsets.
            /// </summary>
            TimeSpan timePerShake = new TimeSpan(0, 0, 0, 0, 10);
            TimeSpan currentTimePerShake = new TimeSpan();
            /// <summary>
            /// Shaking happens only during the first 150 ms of the hold.
            /// </summary>
            TimeSpan totalShakeTime = new TimeSpan(0, 0, 0, 0, 150);
            TimeSpan currenttotalShakeTime = new TimeSpan();
            Vector2 shakeBy = new Vector2();
            /// <summary>
            /// Shake offsets run from −3 to 2 pixels, because Random.Next's upper bound is
            /// exclusive.
            /// </summary>
            int maxShake = 3;
            /// <summary>
            /// Each message has its own Random instance.
            /// </summary>
            Random rand = new Random();

            /// <summary>
            /// Text banner. The target is the background's size when there is one, otherwise the
            /// text size plus 10 pixels. The text is rendered into it at once.
            /// </summary>
            public MessageToDisplay(string currentStringIn, Vector2 posToDrawIn, GraphicsDevice GraphicsDeviceIn, Texture2D messageBackgroundIn, SoundEffect thudIn, bool promptReqiredToClose, Color textColor)
            {
                this.color = Color.White;
                this.currentString = currentStringIn;
                this.GraphicsDevice = GraphicsDeviceIn;
                this.spriteBatch = new SpriteBatch(this.GraphicsDevice);
                this.messageBackground = messageBackgroundIn;
                this.posToDraw = posToDrawIn;
                this.thud = thudIn;
                // Messages that need no prompt start released, so they fade on their own after the
                // hold.
                this.promptRecieved = !promptReqiredToClose;

                this.textSize = Global.largeFont.MeasureString(this.currentString);
                // Ten pixels of padding on each dimension for banners without a background.
                this.textSize += new Vector2(10);
                if (this.messageBackground != null)
                {
                    this.origin = new Vector2(this.messageBackground.Width / 2, this.messageBackground.Height / 2);
                    this.toDraw = new RenderTarget2D(this.GraphicsDevice, this.messageBackground.Width, this.messageBackground.Height);
                }
                else
                {
                    this.origin = new Vector2(textSize.X / 2, textSize.Y / 2);
                    this.toDraw = new RenderTarget2D(GraphicsDevice, (int)textSize.X, (int)textSize.Y);
                }
                // Winds the rotation back by one 30-degree step for each 0.05 scale step from 1 to
                // 0, about 20 steps. Update turns it forward one step per scale increment, so the
                // banner lands upright as it reaches full size.
                float pScale = 1f;
                while (pScale >= 0f)
                {
                    this.rotation -= MathHelper.ToRadians(this.rotationSpeed);
                    pScale -= this.scaleSpeed;
                }

                this.renderImage(textColor);
            }

            /// <summary>
            /// Results panel. It draws the title, the picture thumbnail, target time, actual time
            /// and mistakes (or "Flawless!"), and up to three stars into the panel's target once.
            /// Stars follow the same rule as Grid: 1, plus one for beating the target time, plus
            /// one for no mistakes.
            /// </summary>
            public MessageToDisplay(Vector2 posToDrawIn, String title, Texture2D image, Texture2D star, TimeSpan targetTime, TimeSpan actualTime, int errors, GraphicsDevice GraphicsDeviceIn, Texture2D messageBackgroundIn, SoundEffect thudIn, bool promptReqiredToClose)
            {
                // A local tally used only to colour the stars drawn here.
                int starsEarned = 1;
                this.color = Color.White;
                this.GraphicsDevice = GraphicsDeviceIn;
                this.spriteBatch = new SpriteBatch(this.GraphicsDevice);
                this.messageBackground = messageBackgroundIn;
                this.posToDraw = posToDrawIn;
                this.thud = thudIn;
                this.promptRecieved = !promptReqiredToClose;
                this.origin = new Vector2(this.messageBackground.Width / 2, this.messageBackground.Height / 2);
                this.toDraw = new RenderTarget2D(GraphicsDevice, this.messageBackground.Width, this.messageBackground.Height);
                float pScale = 1f;
                while (pScale >= 0f)
                {
                    this.rotation -= MathHelper.ToRadians(this.rotationSpeed);
                    pScale -= this.scaleSpeed;
                }
                Vector2 tempSize = Global.largeFont.MeasureString(title);
                int padding = 50;
                float textScale = 1f;
                // Shrinks the title in 0.1 steps until it fits the panel width minus 50 pixels.
                while (tempSize.X * textScale > this.toDraw.Width - padding)
                    textScale -= 0.1f;
                // Draws everything into the panel target now; Update and Draw later only move and
                // fade it.
                GraphicsDevice.SetRenderTarget(this.toDraw);
                GraphicsDevice.Clear(Color.Transparent);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                spriteBatch.Draw(this.messageBackground, new Vector2(), null, Color.White, 0, new Vector2(), 1f, SpriteEffects.None, 1f);

                // The title is centred along the top of the panel.
                this.spriteBatch.DrawString(Global.largeFont, title, new Vector2(this.toDraw.Bounds.Center.X, 0), Color.Black, 0, new Vector2(tempSize.X / 2, 0), textScale, SpriteEffects.None, 0.9f);
                // The thumbnail is 170×170, centred under the title.
                this.spriteBatch.Draw(image, new Rectangle(this.toDraw.Bounds.Center.X, (int)tempSize.Y - 10, 170, 170), null, Color.White, 0, new Vector2(image.Width / 2, 0), SpriteEffects.None, 0.8f);

                tempSize = Global.largeFont.MeasureString(Picbox.formatTime(targetTime));
                // Times and mistakes are right-aligned 100 pixels in from the panel's right edge,
                // at y 280, 350 and 420, at 0.7 scale.
                this.spriteBatch.DrawString(Global.largeFont, Picbox.formatTime(targetTime), new Vector2(this.messageBackground.Width - 100, 280), Color.Black, 0, new Vector2(tempSize.X, 0), 0.7f, SpriteEffects.None, 0.9f);
                tempSize = Global.largeFont.MeasureString(Picbox.formatTime(actualTime));
                this.spriteBatch.DrawString(Global.largeFont, Picbox.formatTime(actualTime), new Vector2(this.messageBackground.Width - 100, 350), Color.Black, 0, new Vector2(tempSize.X, 0), 0.7f, SpriteEffects.None, 0.9f);
                if (actualTime <= targetTime) starsEarned++;
                string toUse = null;
                if (errors == 0)
                {
                    toUse = "Flawless!";
                    starsEarned++;
                }
                else toUse = "" + errors;
                tempSize = Global.largeFont.MeasureString(toUse);
                this.spriteBatch.DrawString(Global.largeFont, toUse, new Vector2(this.messageBackground.Width - 100, 420), Color.Black, 0, new Vector2(tempSize.X, 0), 0.7f, SpriteEffects.None, 0.9f);
                // Three star slots in a row; earned stars are white, the rest black.
                for (int i = 0; i < 3; i++)
                {
                    Color starColor = Color.Black;
                    if (i < starsEarned) starColor = Color.White;
                    this.spriteBatch.Draw(star, new Vector2(353 + star.Width * i, 495), starColor);

                }
                this.spriteBatch.End();
                this.GraphicsDevice.SetRenderTarget(null);
                this.messageDisplaying = true;
            }

            /// <summary>
            /// Messages removes and disposes a message once this is true.
            /// </summary>
            public bool isComplete() { return this.complete; }

            /// <summary>
            /// Frees the render target and sprite batch; Messages calls it before dropping the
            /// message.
            /// </summary>
            public void dispose()
            {
                this.toDraw.Dispose();
                this.spriteBatch.Dispose();
            }

            public void closeMessage()
            {
                this.promptRecieved = true;
            }

            /// <summary>
            /// True once the zoom-in is finished, including during the hold and the fade. Grid
            /// waits on this before saving results.
            /// </summary>
            public bool isIdle()
            {
                if (this.scale >= 1f) return true;
                else return false;
            }


            /// <summary>
            /// Fits the text inside the target with a 50-pixel margin, shrinking it in 0.1 steps.
            /// It is centred over the background image, or drawn without a background using the
            /// shared text helper at the target's centre.
            /// </summary>
            public void renderImage(Color textColor)
            {
                Vector2 size = Global.largeFont.MeasureString(this.currentString);
                // Local scale for the text only; it hides the field used for the zoom.
                float scale = 1f;
                while (size.X * scale > this.toDraw.Width - 50 || size.Y * scale > this.toDraw.Height - 50) scale -= 0.1f;
                this.GraphicsDevice.SetRenderTarget(this.toDraw);
                this.GraphicsDevice.Clear(Color.Transparent);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                // With no background, the text is drawn at the origin, which is the target's
                // centre.
                if (this.messageBackground != null)
                {
                    this.spriteBatch.Draw(this.messageBackground, new Vector2(), null, Color.White, 0, new Vector2(), 1f, SpriteEffects.None, 1f);
                    this.spriteBatch.DrawString(Global.largeFont, currentString, new Vector2(this.toDraw.Bounds.Center.X, this.toDraw.Bounds.Center.Y), textColor, 0, size / 2, scale, SpriteEffects.None, 0.9f);
                }
                else Global.DrawText(spriteBatch, currentString, Color.Black, textColor, 1f, 0f, origin, Global.largeFont, 0.8f);
                this.spriteBatch.End();
                this.GraphicsDevice.SetRenderTarget(null);
                this.messageDisplaying = true;
            }

            /// <summary>
            /// Three phases: zoom in by 0.05 per update while rotating 30 degrees, then the hold
            /// with a single thud and the early shake, then the fade once released.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                if (messageDisplaying)
                {
                    if (this.scale < 1f)
                    {
                        this.scale += this.scaleSpeed;
                        this.rotation += MathHelper.ToRadians(this.rotationSpeed);
                    }
                    else if (this.timeToDisplay > TimeSpan.Zero)
                    {
                        // The thud plays on the first update after the zoom-in finishes.
                        if (!thudPlayed)
                        {
                            thud.Play();
                            thudPlayed = true;
                        }
                        this.timeToDisplay -= gameTime.ElapsedGameTime;
                        this.currentTimePerShake += gameTime.ElapsedGameTime;
                        this.currenttotalShakeTime += gameTime.ElapsedGameTime;
                        // A new random offset is chosen each time more than 10 ms has passed,
                        // during the first 150 ms of the hold only.
                        if (this.currenttotalShakeTime < this.totalShakeTime && this.currentTimePerShake > timePerShake)
                        {
                            this.currentTimePerShake = TimeSpan.Zero;
                            this.shakeBy = new Vector2(rand.Next(-maxShake, maxShake), this.rand.Next(-maxShake, maxShake));
                        }
                    }
                    else if (this.color.A > 0 && this.promptRecieved)
                    {
                        // Alpha falls by 15 per update, so a fade from 255 takes 17 updates, and
                        // the scale grows by 0.1 each of those updates.
                        byte colorSpeed = 15;
                        this.color.A = (byte)MathHelper.Clamp(this.color.A - colorSpeed, 0f, 255f);
                        this.color.B = (byte)MathHelper.Clamp(this.color.A - colorSpeed, 0f, 255f);
                        this.color.R = (byte)MathHelper.Clamp(this.color.A - colorSpeed, 0f, 255f);
                        this.color.G = (byte)MathHelper.Clamp(this.color.A - colorSpeed, 0f, 255f);
                        this.scale += 0.1f;
                    }
                    else if (this.color.A == 0) { this.complete = true; }
                }
            }

            /// <summary>
            /// Drawn about its centre at layer 0.3, in front of the grid and HUD in GameScreen's
            /// batch.
            /// </summary>
            public void Draw(SpriteBatch spriteBatch)
            {

                if (this.messageDisplaying)
                {
                    spriteBatch.Draw(this.toDraw, this.posToDraw + this.shakeBy, null, color, this.rotation, this.origin, this.scale, SpriteEffects.None, 0.3f);

                }
            }
        }

        /// <summary>
        /// Shared queue of banners. Every queued message updates and draws at the same time, not in
        /// turn. Grid waits for an empty queue before starting transitions, and for isIdle before
        /// saving.
        /// </summary>
        public class Messages
        {
            /// <summary>
            /// Items leave only through Update, once complete, or through clearQueue.
            /// </summary>
            List<MessageToDisplay> messagesToDisplay;
            Texture2D backGround;
            Texture2D resultsPannel;
            SoundEffect thud;
            Texture2D star;

            public Messages()
            {
                this.messagesToDisplay = new List<MessageToDisplay>();
                this.backGround = Global.Content.Load<Texture2D>("Images\\messageBackground");
                this.resultsPannel = Global.Content.Load<Texture2D>("Images\\resultspannel");
                this.thud = Global.Content.Load<SoundEffect>("Sounds\\thud");
                this.star = Global.Content.Load<Texture2D>("Images\\star");
            }

            /// <summary>
            /// Banner on the standard background at a caller-chosen position.
            /// </summary>
            public void addMessage(string text, Vector2 pos, bool promptToClose, Color textColor)
            {
                this.messagesToDisplay.Add(new MessageToDisplay(text, pos, Global.GraphicsDevice, this.backGround, this.thud, promptToClose, textColor));
            }

            /// <summary>
            /// Centred banner, with or without the background.
            /// </summary>
            public void addMessage(string text, bool showBackground, Color textColor, bool promptToClose)
            {
                if (showBackground)
                    this.messagesToDisplay.Add(new MessageToDisplay(text, new Vector2(Picbox.BackBufferWidth / 2, Picbox.BackBufferHeight / 2), Global.GraphicsDevice, this.backGround, this.thud, promptToClose, textColor));
                else
                    this.messagesToDisplay.Add(new MessageToDisplay(text, new Vector2(Picbox.BackBufferWidth / 2, Picbox.BackBufferHeight / 2), Global.GraphicsDevice, null, this.thud, promptToClose, textColor));

            }

            /// <summary>
            /// Results panel centred on screen; it always needs a prompt to close.
            /// </summary>
            public void addResultsScreen(string title, Texture2D image, TimeSpan targetTime, TimeSpan actualTime, int mistakes)
            {
                this.messagesToDisplay.Add(new MessageToDisplay(new Vector2(Picbox.BackBufferWidth / 2, Picbox.BackBufferHeight / 2), title, image, this.star, targetTime, actualTime, mistakes, Global.GraphicsDevice, this.resultsPannel, this.thud, true));
            }

            public void Draw(SpriteBatch spriteBatch)
            {
                foreach (MessageToDisplay m in messagesToDisplay)
                    m.Draw(spriteBatch);
            }

            /// <summary>
            /// Releases every message so it fades after its hold; messages still zooming in fade
            /// once they reach full size.
            /// </summary>
            public void closeAllMessages()
            {
                foreach (MessageToDisplay m in this.messagesToDisplay)
                {
                    m.closeMessage();
                }
            }

            /// <summary>
            /// Drops every message without disposing its render target.
            /// </summary>
            public void clearQueue()
            {
                this.messagesToDisplay.Clear();
            }

            /// <summary>
            /// True when no message is still zooming in, and also when the queue is empty.
            /// </summary>
            public bool isIdle()
            {
                foreach (MessageToDisplay m in messagesToDisplay)
                {
                    if (!m.isIdle()) return false;
                }
                return true;
            }

            /// <summary>
            /// Grid uses this for "Get Ready..." repeats and to gate the screen change after
            /// results.
            /// </summary>
            public bool messageQueueClear()
            {
                if (this.messagesToDisplay.Count() == 0) return true;
                else return false;
            }

            /// <summary>
            /// Updates every message, then disposes and removes those that have finished fading.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                foreach (MessageToDisplay m in messagesToDisplay)
                    m.Update(gameTime);
                // Removal is by index while counting up, with the count re-read on every pass.
                for (int i = 0; i < messagesToDisplay.Count; i++)
                {
                    if (messagesToDisplay[i].isComplete())
                    {
                        messagesToDisplay[i].dispose();
                        messagesToDisplay.Remove(messagesToDisplay[i]);
                    }
                }
            }
        }
        #endregion Underlying Classes
    }
}
