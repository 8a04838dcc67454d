/*
 * Tracks one player's progress counters and a fixed set of named awardments, unlocks each
 * awardment when its counter crosses a threshold, and shows unlock notifications one at a time.
 * Awardment.unlock marks an awardment, stamps the time and queues it on Global.awardments through
 * addToList. Each Update pulls the next queued awardment once nothing is on screen, plays the
 * sound and steps an animation in updateImage that renders into an off-screen target. Draw then
 * puts that target on screen. Update must run once before addToList or isDisplaying, because the
 * queue and render target are created there.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EasyStorage;
using System.Xml.Serialization;

namespace Picbox
{
    /// <summary>
    /// Holds the counters, every awardment and the notification animation state for one owner, with
    /// all persisted data kept in public fields.
    /// </summary>
    public class Awardments
    {
        public String owner;
        //Description
        public int puzzlesComplete;
        /// <summary>
        /// starsEarned and blocksRemoved are never changed here; Update only compares them with the
        /// 75/150/225/300 and 2500/5000/7500/10000 thresholds.
        /// </summary>
        public int starsEarned;
        public int blocksRemoved;
        public bool colorBlindMode;
        /// <summary>
        /// speed and colorBlindMode are only set to their start values in this class.
        /// </summary>
        public int speed;

        //Awardments
        //Puzzles
        public Awardment twentyFivePuzzleComplete;
        public Awardment fiftyPuzzleComplete;
        public Awardment seventyFivePuzzlesComplete;
        public Awardment onehundredPuzzlesComplete;
        //Stars
        public Awardment seventyFiveStarsEarned;
        public Awardment oneHundredfiftyStarsEarned;
        public Awardment twoHundredTwentyFiveStarsEarned;
        public Awardment threeHundredStarsEarned;
        //Blocks
        public Awardment twothousandFivehundredBlocksRemoved;
        public Awardment fiveThousandBlocksRemoved;
        public Awardment seventhousandFiveHundredBlocksRemoved;
        public Awardment tenThousandBlocksRemoved;
        //Special
        public Awardment firstThreeStars;
        public Awardment tenSeconds;
        public Awardment hitAllWrongBlocks;
        public Awardment watchVid;
        //Seasonal
        public Awardment newYears;
        public Awardment Valenines;
        public Awardment stPatricks;
        public Awardment aprilFools;
        public Awardment mothersDay;
        public Awardment fathersDay;
        public Awardment independenceDay;
        public Awardment summer;
        public Awardment laborDay;
        public Awardment halloween;
        public Awardment thanksgiving;
        public Awardment christmas;

        /// <summary>
        /// FIFO queue of unlocked awardments waiting for their notification; index 0 is shown next.
        /// </summary>
        List<Awardment> waitingToShow;
        /// <summary>
        /// The awardment on screen, or null when idle; a new one is dequeued only while this is
        /// null.
        /// </summary>
        Awardment currentlyShowing;
        /// <summary>
        /// Scale of the icon, grown and shrunk in steps of 0.1 between 0 and about 1.
        /// </summary>
        float imageScale;
        /// <summary>
        /// Only X changes, from -plate width (hidden) up to 0 (fully slid in).
        /// </summary>
        Vector2 plateLoc;
        /// <summary>
        /// True while the notification is entering or holding, false once it starts leaving.
        /// </summary>
        bool showing;
        /// <summary>
        /// Hold time left once the plate is fully in, reset to 3 seconds after each notification.
        /// </summary>
        TimeSpan displayTime;
        /// <summary>
        /// Off-screen target the notification is drawn into; being null also marks that Update has
        /// not yet done its one-time setup.
        /// </summary>
        RenderTarget2D toDisplay;

        /// <summary>
        /// Creates every awardment locked with its title and description, and zeroes the counters
        /// that need it.
        /// </summary>
        public Awardments(String ownerIn)
        {
            owner = ownerIn;
            //puzzles
            twentyFivePuzzleComplete = new Awardment("Baby Steps", "You completed 25 puzzles!");            
            fiftyPuzzleComplete = new Awardment("Progress", "You completed 50 puzzles!");            
            seventyFivePuzzlesComplete = new Awardment("Commitment", "You completed 75 puzzles!");            
            onehundredPuzzlesComplete = new Awardment("Old Hand", "You completed 100 puzzles!");
            //Stars                        
            seventyFiveStarsEarned = new Awardment("A Good Star-t", "You earned 75 stars!");            
            oneHundredfiftyStarsEarned = new Awardment("Mon-Star", "You earned 150 stars!");
            twoHundredTwentyFiveStarsEarned = new Awardment("Superstar!", "You earned 225 stars!");
            threeHundredStarsEarned = new Awardment("This! is! Star-ta!", "You earned 300 stars!");
            //Blocks
            twothousandFivehundredBlocksRemoved = new Awardment("A Chip Off...", "You Removed 2,500 blocks!");
            fiveThousandBlocksRemoved = new Awardment("Blocks Away!", "You Removed 5,000 blocks!");
            seventhousandFiveHundredBlocksRemoved = new Awardment("Block Rockin' Beats!", "You Removed 7,500 blocks!");
            tenThousandBlocksRemoved = new Awardment("Blocks That Shatter", "You Removed 10,000 blocks!");
            //Seasonal
            newYears = new Awardment("Happy New Year! (Seasonal)", "You completed a puzzle in January!");            
            Valenines = new Awardment("Loved Up (Seasonal)", "It's Valenines Day!");            
            stPatricks = new Awardment("Luck of the Irish (Seasonal)", "Have a great St Patricks Day!");            
            aprilFools = new Awardment("Jokes on You (Seasonal)", "April Fools!");            
            mothersDay = new Awardment("Star Wars Day (Seasonal)!", "May the 4th be with you!");            
            fathersDay = new Awardment("Start of Summer (Seasonal)", "So much to look forward to!");            
            independenceDay = new Awardment("Indie Game (Seasonal)", "Independence Day!");            
            summer = new Awardment("Lazy Days (Seasonal)", "Completed a puzzle in August");            
            laborDay = new Awardment("Hard Workin' (Seasonal)", "Work hard, play hard, it's Labor Day!");            
            halloween = new Awardment("Spooky! (Seasonal)", "Happy Halloween!");            
            thanksgiving = new Awardment("Happy Turkey Day! (Seasonal)", "Enjoy Thanksgiving!");            
            christmas = new Awardment("Snow Way! (Seasonal)", "Merry Christmas!");
            //Special
            
            firstThreeStars = new Awardment("Perfect!", "Got 3 stars on a single puzzle");            
            tenSeconds = new Awardment("What's the Rush?", "Completed a puzzle within 10 seconds!");            
            hitAllWrongBlocks = new Awardment("You're Doing it Wrong!", "Hit all the wrong blocks");            
            watchVid = new Awardment("Student", "Watch all of the demonstration video");

            puzzlesComplete = 0;
            colorBlindMode = false;
            speed = 0;
        }

        /// <summary>
        /// Leaves every field at its default, so the awardment fields stay null until assigned
        /// elsewhere.
        /// </summary>
        public Awardments()
        {
        }

        /// <summary>
        /// True while an awardment is on screen or any are queued. Reads waitingToShow, so it needs
        /// one Update to have run first.
        /// </summary>
        public bool isDisplaying()
        {
            //checks if the awardment is currently displaying, if not, goes back to the rest of the game
            if (currentlyShowing == null && waitingToShow.Count == 0)
                return false;
            else
                return true;
        }

        public void Update(GameTime gameTime)
        {
            // One-time setup on the first Update, since it needs the graphics device and the
            // notification textures from Global.
            if (toDisplay == null)
            {
                toDisplay = new RenderTarget2D(Global.GraphicsDevice, Global.awardmentBackgroundImage.Width, Global.awardmentBackgroundImage.Height);
                waitingToShow = new List<Awardment>();
                imageScale = 0;
                // Starts the plate fully off the left edge of the render target, one plate width
                // to the left.
                plateLoc = new Vector2(-Global.awardmentBackgroundImage.Width, 0);
                displayTime = new TimeSpan(0, 0, 3);
            }
            // Starts the next notification only when none is active, so several unlocks in one
            // frame are shown one after another in queue order.
            if (waitingToShow.Count != 0 && currentlyShowing == null)
            {
                currentlyShowing = waitingToShow[0];
                Global.awardmentSound.Play();
                showing = true;
                waitingToShow.RemoveAt(0);
            }
            // Drives the animation and redraws the render target every update while a notification
            // exists.
            if (currentlyShowing != null)
            {
                updateImage(Global.spriteBatch, gameTime);
            }
            //Check if Awardment has been won
            //description awardments
            if (puzzlesComplete >= 25 && !twentyFivePuzzleComplete.unlocked)
                twentyFivePuzzleComplete.unlock();
            if (puzzlesComplete >= 50 && !fiftyPuzzleComplete.unlocked)
                fiftyPuzzleComplete.unlock();
            if (puzzlesComplete >= 75 && !seventyFivePuzzlesComplete.unlocked)
                seventyFivePuzzlesComplete.unlock();
            if (puzzlesComplete >= 100 && !onehundredPuzzlesComplete.unlocked)
                onehundredPuzzlesComplete.unlock();
            if (starsEarned >= 75 && !seventyFiveStarsEarned.unlocked)
                seventyFiveStarsEarned.unlock();
            if (starsEarned >= 150 && !oneHundredfiftyStarsEarned.unlocked)
                oneHundredfiftyStarsEarned.unlock();
            if (starsEarned >= 225 && !twoHundredTwentyFiveStarsEarned.unlocked)
                twoHundredTwentyFiveStarsEarned.unlock();
            if (starsEarned >= 300 && !threeHundredStarsEarned.unlocked)
                threeHundredStarsEarned.unlock();
            if (blocksRemoved >= 2500 && !twothousandFivehundredBlocksRemoved.unlocked)
                twothousandFivehundredBlocksRemoved.unlock();
            if (blocksRemoved >= 5000 && !fiveThousandBlocksRemoved.unlocked)
                fiveThousandBlocksRemoved.unlock();
            if (blocksRemoved >= 7500 && !seventhousandFiveHundredBlocksRemoved.unlocked)
                seventhousandFiveHundredBlocksRemoved.unlock();
            if (blocksRemoved >= 10000 && !tenThousandBlocksRemoved.unlocked)
                tenThousandBlocksRemoved.unlock();

            //reset blocksRemoved
            if (blocksRemoved > 10000 && tenThousandBlocksRemoved.unlocked)
                blocksRemoved = 0;
        }

        /// <summary>
        /// Queues an awardment for display. Awardment.unlock calls this on Global.awardments.
        /// </summary>
        public void addToList(Awardment awardment)
        {
            //add to the list of awardments to trigger display
            waitingToShow.Add(awardment);
        }

        /// <summary>
        /// Steps one frame of the notification and redraws it into toDisplay. Entering: scale the
        /// icon up, slide the plate in, hold for displayTime. Leaving: slide the plate out, shrink
        /// the icon, then clear currentlyShowing so Update can start the next one.
        /// </summary>
        private void updateImage(SpriteBatch spriteBatch, GameTime gameTime)
        {
            //if the awardment triggered the display of the awardment system
            if (showing)
            {
                // Only one phase advances per call, so the plate waits until the icon reaches full
                // size.
                if (imageScale < 1)
                    imageScale += 0.1f;
                else if (plateLoc.X < 0)
                {
                    // 20 pixels per update, clamped so the plate stops exactly at 0 and the else
                    // branch is reached.
                    plateLoc.X += 20;
                    plateLoc.X = MathHelper.Clamp(plateLoc.X, -Global.awardmentBackgroundImage.Width, 0);
                }
                else
                {
                    // When the hold time drops below zero it is reset for the next awardment and
                    // the leaving phase begins.
                    displayTime -= gameTime.ElapsedGameTime;
                    if (displayTime < TimeSpan.Zero)
                    {
                        displayTime = new TimeSpan(0, 0, 3);
                        showing = false;
                    }
                }
            }
            else
            {
                // Mirror of the entry: slide out 20 pixels per update, then shrink, then release
                // the slot.
                if (plateLoc.X > -Global.awardmentBackgroundImage.Width)
                {
                    plateLoc.X -= 20;
                    plateLoc.X = MathHelper.Clamp(plateLoc.X, -Global.awardmentBackgroundImage.Width, 0);
                }
                else if (imageScale > 0)
                    imageScale -= 0.1f;
                else
                    currentlyShowing = null;
            }
            // Clears to transparent so only the icon and plate show when the target is drawn over
            // the game.
            Global.GraphicsDevice.SetRenderTarget(toDisplay);
            Global.GraphicsDevice.Clear(Color.Transparent);
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
            if (currentlyShowing != null)
            {
                // Position and origin are both half the icon width, so the icon scales about a
                // point one half-width from its top-left corner.
                spriteBatch.Draw(Global.awardmentImage, new Vector2(Global.awardmentImage.Width / 2), null, Color.White, 0, new Vector2(Global.awardmentImage.Width / 2), imageScale, SpriteEffects.None, 0.18f);
                if (imageScale >= 1)
                {
                    // Plate and text appear only once the icon is at full size; the text sits 10
                    // pixels right of the icon width and moves with plateLoc.
                    spriteBatch.Draw(Global.awardmentBackgroundImage, plateLoc, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.21f);
                    spriteBatch.DrawString(Global.Font_Buttons, currentlyShowing.title, plateLoc + new Vector2(Global.awardmentImage.Width + 10, 10), Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0.19f);
                    spriteBatch.DrawString(Global.Font_Buttons, currentlyShowing.desc, plateLoc + new Vector2(Global.awardmentImage.Width + 10, 34), Color.Black, 0, Vector2.Zero, 0.35f, SpriteEffects.None, 0.19f);
                }
            }
            spriteBatch.End();
            // Restores the back buffer so later drawing goes to the screen again.
            Global.GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Draws the prepared target only while an awardment is active and after the first Update
        /// has created the target.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            //draw the display
            if (toDisplay != null && currentlyShowing != null)
            {
                spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
                // The origin is the plate's bottom-centre, so the notification is centred
                // horizontally with its bottom edge on the tile-safe bottom.
                spriteBatch.Draw(toDisplay, new Vector2(Picbox.BackBufferWidth / 2, Picbox.TileSafeZone.Bottom), null, Color.White, 0, new Vector2(Global.awardmentBackgroundImage.Width / 2, Global.awardmentBackgroundImage.Height), 1, SpriteEffects.None, 0.2f);
                spriteBatch.End();
            }
        }
    }

    /// <summary>
    /// One awardment: display text, unlocked flag and when it was unlocked.
    /// </summary>
    public class Awardment
    {
        public String title;
        public String desc;
        public bool unlocked;
        /// <summary>
        /// Set only by unlock, to local time.
        /// </summary>
        public DateTime dateUnlocked;

        public Awardment(String titleIn, String descIn)
        {
            //for initializing
            title = titleIn;
            desc = descIn;
            unlocked = false;
        }

        public Awardment()
        {
        }

        /// <summary>
        /// Returns true and queues a notification only on the first call; later calls change
        /// nothing and return false, so no awardment is shown twice.
        /// </summary>
        public bool unlock()
        {
            //if not unlocked already, unlock, otherwise don't set off the awardment
            if (!unlocked)
            {
                unlocked = true;
                dateUnlocked = DateTime.Now;
                // Queues on the global Awardments instance, whichever object holds this awardment.
                Global.awardments.addToList(this);
                return true;
            }
            else
                return false;
        }
    }
}
