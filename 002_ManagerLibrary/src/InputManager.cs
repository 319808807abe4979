using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Managers
{
    /// <summary>
    /// Class to mange key and button inputs
    /// </summary>
    public class InputManager
    {
        //Private Variables
        private KeyboardState OldKbState;
        /// <summary>
        /// Each New/Old pair holds the snapshot from the latest Update and the one before it. Every
        /// query reads these fields, not the live device, so answers stay the same between two
        /// Update calls however often they are asked. Calling Update more than once per frame makes
        /// Old and New close together, and a press can be reported in one call and gone by the
        /// next.
        /// </summary>
        private KeyboardState NewKbState;
        private GamePadState[] OldGpState;
        private GamePadState[] NewGpState;
        private MouseState OldMouseState;
        private MouseState NewMouseState;
        /// <summary>
        /// Starts as PlayerIndex.One, the enum's zero value, because the constructor never assigns
        /// it.
        /// </summary>
        private PlayerIndex currPlayer;
        //Construtor
        public InputManager()
        {
            // There is one slot per PlayerIndex value. The enum runs from One as 0 to Four as 3,
            // so every (int)player lookup lands in 0..3.
            OldGpState = new GamePadState[4];
            NewGpState = new GamePadState[4];
            // Old and New start out as the same snapshot, so nothing reads as just pressed or just
            // released until an Update sees a change. A key that is already held when the manager
            // is built never fires KBPressed for that hold.
            NewKbState = OldKbState = Keyboard.GetState();
            // The loop counts PlayerIndex from One to Four as a contiguous range. Changing the
            // number of pads means changing this bound, the one in Update and the array sizes
            // together.
            for (PlayerIndex p = PlayerIndex.One; p<=PlayerIndex.Four; p++)
                NewGpState[(int)p] = OldGpState[(int)p] = GamePad.GetState(p);
            NewMouseState = OldMouseState = Mouse.GetState();
        }
        /// <summary>
        /// Updates the keyboard, gamepad and mouse states
        /// </summary>
        public void Update()
        {
            //Update Keyboard's State
            OldKbState = NewKbState;
            //Updaet mouse's state
            OldMouseState = NewMouseState;
            //Update Gamepad's State
            for (PlayerIndex p = PlayerIndex.One; p<=PlayerIndex.Four; p++)
                OldGpState[(int)p] = NewGpState[(int)p];
            
            // Polling must come after the copy into the Old fields. If the order were reversed,
            // Old and New would hold the same snapshot, and every Pressed and Released check would
            // return false.
            NewKbState = Keyboard.GetState();
            // Mouse and keyboard are read in the same Update as the pads, so all devices share one
            // frame.
            NewMouseState = Mouse.GetState();
            for (PlayerIndex p = PlayerIndex.One; p<=PlayerIndex.Four; p++)
                NewGpState[(int)p] = GamePad.GetState(p);
        }
        #region Game Pads
        /// <summary>
        /// Current player controling the game
        /// </summary>
        public PlayerIndex CurrentPlayer
        {
            get
            {
                return currPlayer;
            }
            set
            {
                // The value is stored without a check. A value outside One..Four makes every
                // current-player query throw IndexOutOfRangeException when it indexes the state
                // arrays.
                currPlayer = value;
            }
        }

        #region Right Thumbstick

        //  Right Thumb
        /// <summary>
        /// Returns true if given player's right thumbstick is left
        /// </summary>
        public bool RTIsLeft(PlayerIndex player)
        {
            // Any negative X counts. There is no threshold here beyond the dead zone
            // GamePad.GetState applies. A stick pushed diagonally reports a horizontal and a
            // vertical direction at the same time.
            return (NewGpState[(int)player].ThumbSticks.Right.X < 0);
        }

        /// <summary>
        /// Was right thumbstick pointing left
        /// </summary>
        public bool RTWasLeft(PlayerIndex player)
        {
            return (OldGpState[(int)player].ThumbSticks.Right.X < 0);
        }

        /// <summary>
        /// Has given player just moved thumbstick left?
        /// </summary>
        public bool RTPressedLeft(PlayerIndex player)
        {
            // This is true for exactly one Update: the one where X went from zero or positive to
            // negative. If the stick is held left over three Updates, this gives true, false,
            // false.
            return RTIsLeft(player) && !RTWasLeft(player);
        }

        /// <summary>
        /// Has given player just released thumbstick from pointing left?
        /// </summary>
        public bool RTReleasedLeft(PlayerIndex player)
        {
            // Moving the stick straight from left to right in one Update makes this and
            // RTPressedRight true together.
            return !RTIsLeft(player) && RTWasLeft(player);
        }

        /// <summary>
        /// Returns true if current player's right thumbstick is left
        /// </summary>
        public bool RTIsLeft()
        {
            // This runs the same check as the PlayerIndex overload, using whichever player
            // CurrentPlayer holds at call time.
            return RTIsLeft(currPlayer);
        }

        /// <summary>
        /// Was right thumbstick pointing left for current player
        /// </summary>
        public bool RTWasLeft()
        {
            return RTWasLeft(currPlayer);
        }

        /// <summary>
        /// Has current player just moved thumbstick left?
        /// </summary>
        public bool RTPressedLeft()
        {
            return RTPressedLeft(currPlayer);
        }

        /// <summary>
        /// Has current player just released thumbstick from pointing left?
        /// </summary>
        public bool RTReleasedLeft()
        {
            return RTReleasedLeft(currPlayer);
        }

        //  Right Thumb to right
        /// <summary>
        /// Returns true if given player's right thumbstick is right
        /// </summary>
        public bool RTIsRight(PlayerIndex player)
        {
            // Zero is neither left nor right, so a centered stick makes RTIsLeft and RTIsRight
            // both false.
            return (NewGpState[(int)player].ThumbSticks.Right.X > 0);
        }

        /// <summary>
        /// Was right thumbstick pointing right
        /// </summary>
        public bool RTWasRight(PlayerIndex player)
        {
            return (OldGpState[(int)player].ThumbSticks.Right.X > 0);
        }

        /// <summary>
        /// Has given player just moved thumbstick right?
        /// </summary>
        public bool RTPressedRight(PlayerIndex player)
        {
            return RTIsRight(player) && !RTWasRight(player);
        }

        /// <summary>
        /// Has given player just released thumbstick from pointing right?
        /// </summary>
        public bool RTReleasedRight(PlayerIndex player)
        {
            return !RTIsRight(player) && RTWasRight(player);
        }

        /// <summary>
        /// Returns true if current player's right thumbstick is right
        /// </summary>
        public bool RTIsRight()
        {
            return RTIsRight(currPlayer);
        }

        /// <summary>
        /// Was right thumbstick pointing right for current player
        /// </summary>
        public bool RTWasRight()
        {
            return RTWasRight(currPlayer);
        }

        /// <summary>
        /// Has current player just moved thumbstick right?
        /// </summary>
        public bool RTPressedRight()
        {
            return RTPressedRight(currPlayer);
        }

        /// <summary>
        /// Has current player just released thumbstick from pointing right?
        /// </summary>
        public bool RTReleasedRight()
        {
            return RTReleasedRight(currPlayer);
        }

        //  Right Thumb to Up
        /// <summary>
        /// Returns true if given player's right thumbstick is up
        /// </summary>
        public bool RTIsUp(PlayerIndex player)
        {
            // Positive Y is up, following how XNA reports thumbstick Y. The vertical checks use
            // the same sign rules as the horizontal ones.
            return (NewGpState[(int)player].ThumbSticks.Right.Y > 0);
        }

        /// <summary>
        /// Was right thumbstick pointing up
        /// </summary>
        public bool RTWasUp(PlayerIndex player)
        {
            return (OldGpState[(int)player].ThumbSticks.Right.Y > 0);
        }

        /// <summary>
        /// Has given player just moved thumbstick up?
        /// </summary>
        public bool RTPressedUp(PlayerIndex player)
        {
            return RTIsUp(player) && !RTWasUp(player);
        }

        /// <summary>
        /// Has given player just released thumbstick from pointing up?
        /// </summary>
        public bool RTReleasedUp(PlayerIndex player)
        {
            return !RTIsUp(player) && RTWasUp(player);
        }

        /// <summary>
        /// Returns true if current player's right thumbstick is up
        /// </summary>
        public bool RTIsUp()
        {
            return RTIsUp(currPlayer);
        }

        /// <summary>
        /// Was right thumbstick pointing up for current player
        /// </summary>
        public bool RTWasUp()
        {
            return RTWasUp(currPlayer);
        }

        /// <summary>
        /// Has current player just moved thumbstick up?
        /// </summary>
        public bool RTPressedUp()
        {
            return RTPressedUp(currPlayer);
        }

        /// <summary>
        /// Has current player just released thumbstick from pointing up?
        /// </summary>
        public bool RTReleasedUp()
        {
            return RTReleasedUp(currPlayer);
        }

        //  Right Thumb down
        /// <summary>
        /// Returns true if given player's right thumbstick is down
        /// </summary>
        public bool RTIsDown(PlayerIndex player)
        {
            return (NewGpState[(int)player].ThumbSticks.Right.Y < 0);
        }

        /// <summary>
        /// Was right thumbstick pointing down
        /// </summary>
        public bool RTWasDown(PlayerIndex player)
        {
            return (OldGpState[(int)player].ThumbSticks.Right.Y < 0);
        }

        /// <summary>
        /// Has given player just moved thumbstick down?
        /// </summary>
        public bool RTPressedDown(PlayerIndex player)
        {
            return RTIsDown(player) && !RTWasDown(player);
        }

        /// <summary>
        /// Has given player just released thumbstick from pointing down?
        /// </summary>
        public bool RTReleasedDown(PlayerIndex player)
        {
            return !RTIsDown(player) && RTWasDown(player);
        }

        /// <summary>
        /// Returns true if current player's right thumbstick is down
        /// </summary>
        public bool RTIsDown()
        {
            return RTIsDown(currPlayer);
        }

        /// <summary>
        /// Was right thumbstick pointing down for current player
        /// </summary>
        public bool RTWasDown()
        {
            return RTWasDown(currPlayer);
        }

        /// <summary>
        /// Has current player just moved thumbstick down?
        /// </summary>
        public bool RTPressedDown()
        {
            return RTPressedDown(currPlayer);
        }

        /// <summary>
        /// Has current player just released thumbstick from pointing down?
        /// </summary>
        public bool RTReleasedDown()
        {
            return RTReleasedDown(currPlayer);
        }

        #endregion Right Thumbstick

        #region Left Thumbstick
        //  Left Thumb
        /// <summary>
        /// Returns true if given player's left thumbstick is left
        /// </summary>
        public bool LTIsLeft(PlayerIndex player)
        {
            // Same rules as the right-stick checks, but reading ThumbSticks.Left. LT in this
            // region means the left stick.
            return (NewGpState[(int)player].ThumbSticks.Left.X < 0);
        }

        /// <summary>
        /// Was left thumbstick pointing left
        /// </summary>
        public bool LTWasLeft(PlayerIndex player)
        {
            return (OldGpState[(int)player].ThumbSticks.Left.X < 0);
        }

        /// <summary>
        /// Has given player just moved thumbstick left?
        /// </summary>
        public bool LTPressedLeft(PlayerIndex player)
        {
            return LTIsLeft(player) && !LTWasLeft(player);
        }

        /// <summary>
        /// Has given player just released thumbstick from pointing left?
        /// </summary>
        public bool LTReleasedLeft(PlayerIndex player)
        {
            return !LTIsLeft(player) && LTWasLeft(player);
        }

        /// <summary>
        /// Returns true if current player's left thumbstick is left
        /// </summary>
        public bool LTIsLeft()
        {
            return LTIsLeft(currPlayer);
        }

        /// <summary>
        /// Was left thumbstick pointing left for current player
        /// </summary>
        public bool LTWasLeft()
        {
            return LTWasLeft(currPlayer);
        }

        /// <summary>
        /// Has current player just moved thumbstick left?
        /// </summary>
        public bool LTPressedLeft()
        {
            return LTPressedLeft(currPlayer);
        }

        /// <summary>
        /// Has current player just released thumbstick from pointing left?
        /// </summary>
        public bool LTReleasedLeft()
        {
            return LTReleasedLeft(currPlayer);
        }

        //  Left Thumb to right
        /// <summary>
        /// Returns true if given player's left thumbstick is right
        /// </summary>
        public bool LTIsRight(PlayerIndex player)
        {
            return (NewGpState[(int)player].ThumbSticks.Left.X > 0);
        }

        /// <summary>
        /// Was left thumbstick pointing right
        /// </summary>
        public bool LTWasRight(PlayerIndex player)
        {
            return (OldGpState[(int)player].ThumbSticks.Left.X > 0);
        }

        /// <summary>
        /// Has given player just moved thumbstick right?
        /// </summary>
        public bool LTPressedRight(PlayerIndex player)
        {
            return LTIsRight(player) && !LTWasRight(player);
        }

        /// <summary>
        /// Has given player just released thumbstick from pointing right?
        /// </summary>
        public bool LTReleasedRight(PlayerIndex player)
        {
            return !LTIsRight(player) && LTWasRight(player);
        }

        /// <summary>
        /// Returns true if current player's left thumbstick is right
        /// </summary>
        public bool LTIsRight()
        {
            return LTIsRight(currPlayer);
        }

        /// <summary>
        /// Was left thumbstick pointing right for current player
        /// </summary>
        public bool LTWasRight()
        {
            return LTWasRight(currPlayer);
        }

        /// <summary>
        /// Has current player just moved thumbstick right?
        /// </summary>
        public bool LTPressedRight()
        {
            return LTPressedRight(currPlayer);
        }

        /// <summary>
        /// Has current player just released thumbstick from pointing right?
        /// </summary>
        public bool LTReleasedRight()
        {
            return LTReleasedRight(currPlayer);
        }

        //  Left Thumb to Up
        /// <summary>
        /// Returns true if given player's left thumbstick is up
        /// </summary>
        public bool LTIsUp(PlayerIndex player)
        {
            return (NewGpState[(int)player].ThumbSticks.Left.Y > 0);
        }

        /// <summary>
        /// Was left thumbstick pointing up
        /// </summary>
        public bool LTWasUp(PlayerIndex player)
        {
            return (OldGpState[(int)player].ThumbSticks.Left.Y > 0);
        }

        /// <summary>
        /// Has given player just moved thumbstick up?
        /// </summary>
        public bool LTPressedUp(PlayerIndex player)
        {
            return LTIsUp(player) && !LTWasUp(player);
        }

        /// <summary>
        /// Has given player just released thumbstick from pointing up?
        /// </summary>
        public bool LTReleasedUp(PlayerIndex player)
        {
            return !LTIsUp(player) && LTWasUp(player);
        }

        /// <summary>
        /// Returns true if current player's left thumbstick is up
        /// </summary>
        public bool LTIsUp()
        {
            return LTIsUp(currPlayer);
        }

        /// <summary>
        /// Was left thumbstick pointing up for current player
        /// </summary>
        public bool LTWasUp()
        {
            return LTWasUp(currPlayer);
        }

        /// <summary>
        /// Has current player just moved thumbstick up?
        /// </summary>
        public bool LTPressedUp()
        {
            return LTPressedUp(currPlayer);
        }

        /// <summary>
        /// Has current player just released thumbstick from pointing up?
        /// </summary>
        public bool LTReleasedUp()
        {
            return LTReleasedUp(currPlayer);
        }

        //  Left Thumb down
        /// <summary>
        /// Returns true if given player's left thumbstick is down
        /// </summary>
        public bool LTIsDown(PlayerIndex player)
        {
            return (NewGpState[(int)player].ThumbSticks.Left.Y < 0);
        }

        /// <summary>
        /// Was left thumbstick pointing down
        /// </summary>
        public bool LTWasDown(PlayerIndex player)
        {
            return (OldGpState[(int)player].ThumbSticks.Left.Y < 0);
        }

        /// <summary>
        /// Has given player just moved thumbstick down?
        /// </summary>
        public bool LTPressedDown(PlayerIndex player)
        {
            return LTIsDown(player) && !LTWasDown(player);
        }

        /// <summary>
        /// Has given player just released thumbstick from pointing down?
        /// </summary>
        public bool LTReleasedDown(PlayerIndex player)
        {
            return !LTIsDown(player) && LTWasDown(player);
        }

        /// <summary>
        /// Returns true if current player's left thumbstick is down
        /// </summary>
        public bool LTIsDown()
        {
            return LTIsDown(currPlayer);
        }

        /// <summary>
        /// Was left thumbstick pointing down for current player
        /// </summary>
        public bool LTWasDown()
        {
            return LTWasDown(currPlayer);
        }

        /// <summary>
        /// Has current player just moved thumbstick down?
        /// </summary>
        public bool LTPressedDown()
        {
            return LTPressedDown(currPlayer);
        }

        /// <summary>
        /// Has current player just released thumbstick from pointing down?
        /// </summary>
        public bool LTReleasedDown()
        {
            return LTReleasedDown(currPlayer);
        }
        #endregion Left Thumbstick

        #region Left Toggles
        //  Left Thumb
        /// <summary>
        /// Returns true if given player's left Toggle is left /DPad via Left Thumb
        /// </summary>
        public bool GPIsLeft(PlayerIndex player)
        {
            // DPad and left stick are merged, so either one alone is enough. This overlaps
            // LTIsLeft, which reads only the stick.
            return ((NewGpState[(int)player].DPad.Left == ButtonState.Pressed) || (NewGpState[(int)player].ThumbSticks.Left.X < 0));
        }

        /// <summary>
        /// Was left Toggle pointing left /DPad via Left Thumb
        /// </summary>
        public bool GPWasLeft(PlayerIndex player)
        {
            return ((OldGpState[(int)player].DPad.Left == ButtonState.Pressed) || (OldGpState[(int)player].ThumbSticks.Left.X < 0));
        }

        /// <summary>
        /// Has given player just moved Toggle left /DPad via Left Thumb?
        /// </summary>
        public bool GPLeft(PlayerIndex player)
        {
            // The edge is taken on the merged value. If the DPad is already held left, also
            // pushing the stick left does not fire again. Releasing one while the other stays left
            // does not end the press either.
            return GPIsLeft(player) && !GPWasLeft(player);
        }

        /// <summary>
        /// Returns true if current player's left Toggle is left /DPad via Left Thumb
        /// </summary>
        public bool GPIsLeft()
        {
            return GPIsLeft(currPlayer);
        }

        /// <summary>
        /// Was left Toggle pointing left for current player /DPad via Left Thumb
        /// </summary>
        public bool GPWasLeft()
        {
            return GPWasLeft(currPlayer);
        }

        /// <summary>
        /// Has current player just moved Toggle left /DPad via Left Thumb?
        /// </summary>
        public bool GPLeft()
        {
            return GPLeft(currPlayer);
        }

        //  Left Toggle to right
        /// <summary>
        /// Returns true if given player's left Toggle is right
        /// </summary>
        public bool GPIsRight(PlayerIndex player)
        {
            // Same merge of DPad and left stick as for left. Zero on the stick counts as centered.
            return ((NewGpState[(int)player].DPad.Right == ButtonState.Pressed) || (NewGpState[(int)player].ThumbSticks.Left.X > 0));
        }

        /// <summary>
        /// Was left Toggle pointing right
        /// </summary>
        public bool GPWasRight(PlayerIndex player)
        {
            return ((OldGpState[(int)player].DPad.Right == ButtonState.Pressed) || (OldGpState[(int)player].ThumbSticks.Left.X > 0));
        }

        /// <summary>
        /// Has given player just moved Toggle right?
        /// </summary>
        public bool GPRight(PlayerIndex player)
        {
            return GPIsRight(player) && !GPWasRight(player);
        }

        /// <summary>
        /// Returns true if current player's left Toggle is right
        /// </summary>
        public bool GPIsRight()
        {
            return GPIsRight(currPlayer);
        }

        /// <summary>
        /// Was left Toggle pointing right for current player
        /// </summary>
        public bool GPWasRight()
        {
            return GPWasRight(currPlayer);
        }

        /// <summary>
        /// Has current player just moved Toggle right?
        /// </summary>
        public bool GPRight()
        {
            return GPRight(currPlayer);
        }

        //  Left Toggle down
        /// <summary>
        /// Returns true if given player's left Toggle is down
        /// </summary>
        public bool GPIsDown(PlayerIndex player)
        {
            // Negative left-stick Y counts as down here, matching LTIsDown.
            return ((NewGpState[(int)player].DPad.Down == ButtonState.Pressed) || (NewGpState[(int)player].ThumbSticks.Left.Y < 0));
        }

        /// <summary>
        /// Was left Toggle pointing down
        /// </summary>
        public bool GPWasDown(PlayerIndex player)
        {
            return ((OldGpState[(int)player].DPad.Down == ButtonState.Pressed) || (OldGpState[(int)player].ThumbSticks.Left.Y < 0));
        }

        /// <summary>
        /// Has given player just moved Toggle down?
        /// </summary>
        public bool GPDown(PlayerIndex player)
        {
            return GPIsDown(player) && !GPWasDown(player);
        }

        /// <summary>
        /// Returns true if current player's left Toggle is down
        /// </summary>
        public bool GPIsDown()
        {
            return GPIsDown(currPlayer);
        }

        /// <summary>
        /// Was left Toggle pointing down for current player
        /// </summary>
        public bool GPWasDown()
        {
            return GPWasDown(currPlayer);
        }

        /// <summary>
        /// Has current player just moved Toggle down?
        /// </summary>
        public bool GPDown()
        {
            return GPDown(currPlayer);
        }

        //  Left Thumb to Up
        /// <summary>
        /// Returns true if given player's left Toggle is up
        /// </summary>
        public bool GPIsUp(PlayerIndex player)
        {
            return ((NewGpState[(int)player].DPad.Up == ButtonState.Pressed) || (NewGpState[(int)player].ThumbSticks.Left.Y > 0));
        }

        /// <summary>
        /// Was left Toggle pointing up
        /// </summary>
        public bool GPWasUp(PlayerIndex player)
        {
            return ((OldGpState[(int)player].DPad.Up == ButtonState.Pressed) || (OldGpState[(int)player].ThumbSticks.Left.Y > 0));
        }

        /// <summary>
        /// Has given player just moved Toggle up?
        /// </summary>
        public bool GPUp(PlayerIndex player)
        {
            return GPIsUp(player) && !GPWasUp(player);
        }

        /// <summary>
        /// Returns true if current player's left Toggle is up
        /// </summary>
        public bool GPIsUp()
        {
            return GPIsUp(currPlayer);
        }

        /// <summary>
        /// Was left Toggle pointing up for current player
        /// </summary>
        public bool GPWasUp()
        {
            return GPWasUp(currPlayer);
        }

        /// <summary>
        /// Has current player just moved Toggle up?
        /// </summary>
        public bool GPUp()
        {
            return GPUp(currPlayer);
        }
        #endregion Left Toggles

        #region Buttons
        //  Buttons
        /// <summary>
        /// Is given player's Button is Pressed
        /// </summary>
        public bool GPIsPressed(PlayerIndex player, Buttons Button)
        {
            // Reads the snapshot from the latest Update. Buttons covers face buttons, shoulders,
            // stick clicks and more through one method.
            return NewGpState[(int)player].IsButtonDown(Button);
        }

        /// <summary>
        /// Was given player's Button is Pressed
        /// </summary>
        public bool GPWasPressed(PlayerIndex player, Buttons Button)
        {
            return OldGpState[(int)player].IsButtonDown(Button);
        }

        /// <summary>
        /// Has give player pressed Button?
        /// </summary>
        public bool GPPressed(PlayerIndex player, Buttons Button)
        {
            // True only in the Update where the button went from up to down. Holding it keeps
            // GPIsPressed true but makes this false from the next Update on.
            return GPIsPressed(player, Button) && !GPWasPressed(player, Button);
        }

        /// <summary>
        /// Has given player releases Button?
        /// </summary>
        public bool GPReleased(PlayerIndex player, Buttons Button)
        {
            // True only in the first Update after the button comes back up.
            return !GPIsPressed(player, Button) && GPWasPressed(player, Button);
        }

        /// <summary>
        /// Returns true if given player's right trigger is pressed enough
        /// </summary>
        public bool RTIsPressed(PlayerIndex player)
        {
            // In this region RT means the right trigger, while in the thumbstick region RT means
            // the right stick. The names do not clash because these end in Pressed rather than a
            // direction. Trigger values run from 0 to 1 and must exceed 0.25: a value of 0.25
            // counts as released, and 0.26 counts as pressed.
            return (NewGpState[(int)player].Triggers.Right > 0.25);
        }

        /// <summary>
        /// Was right trigger pressed
        /// </summary>
        public bool RTWasPressed(PlayerIndex player)
        {
            return (OldGpState[(int)player].Triggers.Right > 0.25);
        }

        /// <summary>
        /// Has given player just pressed trigger enough?
        /// </summary>
        public bool RTPressed(PlayerIndex player)
        {
            // The edge is on the thresholded value. Going from 0.1 to 0.6 in one Update fires.
            // Going from 0.6 to 0.9 does not, since both are above 0.25.
            return RTIsPressed(player) && !RTWasPressed(player);
        }

        /// <summary>
        /// Has given player just released trigger?
        /// </summary>
        public bool RTReleased(PlayerIndex player)
        {
            // Fires when the trigger falls to 0.25 or below after being above it, even if it is
            // not fully let go.
            return !RTIsPressed(player) && RTWasPressed(player);
        }

        /// <summary>
        /// Returns true if given player's left trigger is pressed enough
        /// </summary>
        public bool LTIsPressed(PlayerIndex player)
        {
            // The left trigger uses the same 0.25 threshold. LT here means the left trigger, not
            // the left stick.
            return (NewGpState[(int)player].Triggers.Left > 0.25);
        }

        /// <summary>
        /// Was left trigger pressed
        /// </summary>
        public bool LTWasPressed(PlayerIndex player)
        {
            return (OldGpState[(int)player].Triggers.Left > 0.25);
        }

        /// <summary>
        /// Has given player just pressed trigger enough?
        /// </summary>
        public bool LTPressed(PlayerIndex player)
        {
            return LTIsPressed(player) && !LTWasPressed(player);
        }

        /// <summary>
        /// Has given player just released trigger?
        /// </summary>
        public bool LTReleased(PlayerIndex player)
        {
            return !LTIsPressed(player) && LTWasPressed(player);
        }
        #endregion Buttons

        #region Current Player
        //  Buttons - current player
        /// <summary>
        /// Is current player's Button is Pressed
        /// </summary>
        public bool GPIsPressed(Buttons Button)
        {
            // These overloads forward to the PlayerIndex versions with currPlayer. A change to
            // CurrentPlayer takes effect on the next query, and the edges then come from that
            // player's own Old and New states.
            return GPIsPressed(currPlayer, Button);
        }

        /// <summary>
        /// Was current player's Button is Pressed
        /// </summary>
        public bool GPWasPressed(Buttons Button)
        {
            return GPWasPressed(currPlayer, Button);
        }

        /// <summary>
        /// Has current player pressed Button?
        /// </summary>
        public bool GPPressed(Buttons Button)
        {
            return GPPressed(currPlayer, Button);
        }

        /// <summary>
        /// Has current player releases Button?
        /// </summary>
        public bool GPReleased(Buttons Button)
        {
            return GPReleased(currPlayer, Button);
        }

        /// <summary>
        /// Returns true if current player's right trigger is pressed enough
        /// </summary>
        public bool RTIsPressed()
        {
            return RTIsPressed(currPlayer);
        }

        /// <summary>
        /// Was right trigger pressed for current player
        /// </summary>
        public bool RTWasPressed()
        {
            return RTWasPressed(currPlayer);
        }

        /// <summary>
        /// Has current player just pressed trigger enough?
        /// </summary>
        public bool RTPressed()
        {
            return RTPressed(currPlayer);
        }

        /// <summary>
        /// Has current player just released trigger?
        /// </summary>
        public bool RTReleased()
        {
            return RTReleased(currPlayer);
        }

        /// <summary>
        /// Returns true if current player's left trigger is pressed enough
        /// </summary>
        public bool LTIsPressed()
        {
            return LTIsPressed(currPlayer);
        }

        /// <summary>
        /// Was left trigger pressed
        /// </summary>
        public bool LTWasPressed()
        {
            return LTWasPressed(currPlayer);
        }

        /// <summary>
        /// Has current player just pressed trigger enough?
        /// </summary>
        public bool LTPressed()
        {
            return LTPressed(currPlayer);
        }

        /// <summary>
        /// Has current player just released trigger?
        /// </summary>
        public bool LTReleased()
        {
            return LTReleased(currPlayer);
        }
        #endregion Current Player

        /// <summary>
        /// Returns tge given player's DPad state
        /// </summary>
        public GamePadDPad GPDPad(PlayerIndex player)
        {
            // Returns the snapshot from the latest Update, not a live read and not the previous
            // frame.
            return NewGpState[(int)player].DPad;
        }

        /// <summary>
        /// Returns the current player's DPad state
        /// </summary>
        public GamePadDPad GPDPad()
        {
            return GPDPad(currPlayer);
        }

        /// <summary>
        /// Gets the given player's thumb state object
        /// </summary>
        public GamePadThumbSticks GPThumbs(PlayerIndex player)
        {
            // Raw stick vectors from the latest Update. Callers that need a threshold apply their
            // own, since the direction checks above treat any nonzero value as a direction.
            return NewGpState[(int)player].ThumbSticks;
        }

        /// <summary>
        /// Gets the current player's thumb state objier
        /// </summary>
        public GamePadThumbSticks GPThumbs()
        {
            return GPThumbs(currPlayer);
        }

        /// <summary>
        /// Gets the current player's thumb state object
        /// </summary>
        public GamePadThumbSticks Thumbs
        {
            get
            {
                // Same value as GPThumbs() for the current player, in property form.
                return GPThumbs(currPlayer);
            }
        }

        /// <summary>
        /// Gets the given player's trigger state object
        /// </summary>
        public GamePadTriggers GPTriggers(PlayerIndex player)
        {
            // Raw trigger values from the latest Update, with no 0.25 threshold applied.
            return NewGpState[(int)player].Triggers;
        }

        /// <summary>
        /// Gets the current player's trigger state object
        /// </summary>
        public GamePadTriggers GPTriggers()
        {
            return GPTriggers(currPlayer);
        }

        /// <summary>
        /// Gets the current player's trigger state object
        /// </summary>
        public GamePadTriggers Triggers
        {
            get
            {
                return GPTriggers(currPlayer);
            }
        }
        #endregion Game Pads
        #region Keyboard
        /// <summary>
        /// Has key been pressed?
        /// </summary>
        public bool KBIsPressed(Keys key)
        {
            // Reads the keyboard as of the last Update. A key pressed and released between two
            // Updates is never seen.
            return NewKbState.IsKeyDown(key);
        }

        /// <summary>
        /// Was key pressed last time
        /// </summary>
        public bool KBWasPressed(Keys key)
        {
            return OldKbState.IsKeyDown(key);
        }

        /// <summary>
        /// Was key just pressed
        /// </summary>
        public bool KBPressed(Keys key)
        {
            // True only in the first Update that sees the key down. Holding the key keeps
            // KBIsPressed true but makes this false from then on.
            return KBIsPressed(key) && !KBWasPressed(key);
        }

        /// <summary>
        /// Was key just released
        /// </summary>
        public bool KBReleased(Keys key)
        {
            // True only in the first Update after the key goes up. KBPressed and KBReleased can
            // never both be true for one key in the same Update.
            return !KBIsPressed(key) && KBWasPressed(key);
        }
        #endregion Keyboard

    }
}
