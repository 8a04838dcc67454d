/*
 * Tracks one gamepad from frame to frame. Update moves the last state into previous and reads a
 * new one, so the query methods report either edges (pressed now but not before) or levels. Update
 * also counts down a rumble started by vibrate. It also turns the D-pad and left stick into
 * per-direction menu presses that auto-repeat: once at first, then after 400 ms, then every 100
 * ms. Update must run once per frame before any query, because the queries only read what it
 * stored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Picbox
{
    public class Controller
    {
        /// <summary>
        /// Set to the profile signed in at the index when setIndex ran, or null if there was none;
        /// getGamertag turns null into an empty string.
        /// </summary>
        public SignedInGamer gamer;
        PlayerIndex index = PlayerIndex.One;
        /// <summary>
        /// previous is written only by Update, so until the first Update it is the default state,
        /// with every button Released.
        /// </summary>
        GamePadState current, previous;
        TimeSpan vibrateTime;

        enum Direction { Up, Down, Left, Right }
        /// <summary>
        /// Each array has one slot per Direction, indexed by the enum value 0 to 3. menuHeld is
        /// last frame's level, menuPressed is this frame's result, and menuRepeat is the time left
        /// before the next repeat.
        /// </summary>
        bool[] menuHeld = new bool[4];
        bool[] menuPressed = new bool[4];
        TimeSpan[] menuRepeat = new TimeSpan[4];
        TimeSpan firstRepeatDelay = new TimeSpan(0, 0, 0, 0, 400);
        TimeSpan repeatDelay = new TimeSpan(0, 0, 0, 0, 100);

        public void setIndex(PlayerIndex indexIn)
        {
            index = indexIn;
            // profileChanged later compares this reference with the slot, to notice a sign-out or
            // a switch of profile.
            gamer = Gamer.SignedInGamers[indexIn];
            // Reading the state here makes isConnected meaningful before the first Update.
            current = GamePad.GetState(indexIn);
        }

        public PlayerIndex getIndex()
        {
            return index;
        }

        public string getGamertag()
        {
            if (gamer == null)
                return "";
            return gamer.Gamertag;
        }

        public bool profileChanged()
        {
            // This stays false when nobody was signed in at setIndex, even if someone signs in
            // later. It is true when the slot now holds a different object or null.
            return gamer != null && Gamer.SignedInGamers[index] != gamer;
        }

        public bool isConnected()
        {
            return current.IsConnected;
        }

        public void vibrate(TimeSpan time)
        {
            vibrateTime = time;
            GamePad.SetVibration(index, 1, 1);
        }

        public void Update(GameTime gameTime)
        {
            previous = current;
            current = GamePad.GetState(index);

            // Example: vibrate(0.5 s) at 60 fps loses about 16.7 ms per frame, so the motors stop
            // after about 30 frames.
            if (vibrateTime > TimeSpan.Zero)
            {
                vibrateTime -= gameTime.ElapsedGameTime;
                if (vibrateTime <= TimeSpan.Zero)
                    GamePad.SetVibration(index, 0, 0);
            }

            Vector2 stick = current.ThumbSticks.Left;
            // A stick pushed past half deflection counts the same as the D-pad, so a diagonal can
            // hold two directions at once.
            updateMenu(Direction.Up, current.DPad.Up == ButtonState.Pressed || stick.Y > 0.5f, gameTime);
            updateMenu(Direction.Down, current.DPad.Down == ButtonState.Pressed || stick.Y < -0.5f, gameTime);
            updateMenu(Direction.Left, current.DPad.Left == ButtonState.Pressed || stick.X < -0.5f, gameTime);
            updateMenu(Direction.Right, current.DPad.Right == ButtonState.Pressed || stick.X > 0.5f, gameTime);
        }

        private void updateMenu(Direction d, bool held, GameTime gameTime)
        {
            int i = (int)d;
            menuPressed[i] = false;
            // Example at 60 fps, held from frame 0: it fires at frame 0, fires again once 400 ms
            // have been subtracted (about frame 24), then every 100 ms (about 6 frames).
            if (held && !menuHeld[i])
            {
                menuPressed[i] = true;
                menuRepeat[i] = firstRepeatDelay;
            }
            else if (held)
            {
                // Time is only subtracted while the direction is held. A release followed by a new
                // press starts over at firstRepeatDelay.
                menuRepeat[i] -= gameTime.ElapsedGameTime;
                if (menuRepeat[i] <= TimeSpan.Zero)
                {
                    menuPressed[i] = true;
                    menuRepeat[i] = repeatDelay;
                }
            }
            menuHeld[i] = held;
        }

        private bool pressed(ButtonState now, ButtonState before)
        {
            return now == ButtonState.Pressed && before == ButtonState.Released;
        }

        public bool A_Pressed() { return pressed(current.Buttons.A, previous.Buttons.A); }
        public bool B_Pressed() { return pressed(current.Buttons.B, previous.Buttons.B); }
        public bool X_Pressed() { return pressed(current.Buttons.X, previous.Buttons.X); }
        public bool Y_Pressed() { return pressed(current.Buttons.Y, previous.Buttons.Y); }
        public bool LB_Pressed() { return pressed(current.Buttons.LeftShoulder, previous.Buttons.LeftShoulder); }
        public bool RB_Pressed() { return pressed(current.Buttons.RightShoulder, previous.Buttons.RightShoulder); }
        public bool Start_Pressed() { return pressed(current.Buttons.Start, previous.Buttons.Start); }
        public bool Back_Pressed() { return pressed(current.Buttons.Back, previous.Buttons.Back); }
        public bool LS_Pressed() { return pressed(current.Buttons.LeftStick, previous.Buttons.LeftStick); }

        public bool A_Held() { return current.Buttons.A == ButtonState.Pressed; }
        public bool X_Held() { return current.Buttons.X == ButtonState.Pressed; }
        public bool Y_Held() { return current.Buttons.Y == ButtonState.Pressed; }

        /// <summary>
        /// The gameTime argument is not used. The answer comes from the last Update.
        /// </summary>
        public bool Menu_Up_Pressed(GameTime gameTime) { return menuPressed[(int)Direction.Up]; }
        public bool Menu_Down_Pressed(GameTime gameTime) { return menuPressed[(int)Direction.Down]; }
        public bool Menu_Left_Pressed(GameTime gameTime) { return menuPressed[(int)Direction.Left]; }
        public bool Menu_Right_Pressed(GameTime gameTime) { return menuPressed[(int)Direction.Right]; }

        public Vector2 getLeftThumbstick()
        {
            return current.ThumbSticks.Left;
        }
    }
}
