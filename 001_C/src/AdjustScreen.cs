/*
 * Shows a fixed image at the top-left and lets a gamepad user change the shared GameGlobals.Adjust
 * value with the shoulder buttons, kept within 0 to 200. Pressing A runs the SaveAction handed to
 * the constructor and then leaves through GoPrevious.
 */
using System;

using Managers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Element
{
    class AdjustScreen : Screen
    {
        private Texture2D image;
        private SaveAction Action;
        private int AdjustSize = 1;
        /// <summary>
        /// HeldTime counts milliseconds while either shoulder button stays down; LastAction counts
        /// milliseconds since the last step and limits repeats to one per 150 ms.
        /// </summary>
        private int HeldTime = 0, LastAction = 0;

        public AdjustScreen(Texture2D Image, SaveAction Function)
        {
            image = Image;
            Action = Function;
        }



        public override void Draw(GameTime gameTime)
        {
            ScreenManager.spriteBatch.Begin();
            
            ScreenManager.spriteBatch.Draw(image, Vector2.Zero, Color.White);
        
            ScreenManager.spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            LastAction += gameTime.ElapsedGameTime.Milliseconds;

            HeldTime += gameTime.ElapsedGameTime.Milliseconds;
            if (!ScreenManager.inputManager.GPIsPressed(Buttons.LeftShoulder) && !ScreenManager.inputManager.GPIsPressed(Buttons.RightShoulder))
            {
                HeldTime = 0;
            }

            // The step size is the whole part of the natural log of the hold time: a 16 ms first
            // frame gives 2 and a one-second hold gives 6. When no shoulder button is held, no
            // step is applied.
            AdjustSize = (int)System.Math.Log(HeldTime);
            if (LastAction > 150)
            {
                if (ScreenManager.inputManager.GPIsPressed(Buttons.LeftShoulder))
                {
                    GameGlobals.Adjust -= AdjustSize;
                    LastAction = 0;
                }
                else if (ScreenManager.inputManager.GPIsPressed(Buttons.RightShoulder))
                {
                    GameGlobals.Adjust += AdjustSize;
                    LastAction = 0;
                }
            }

            while (GameGlobals.Adjust < 0)
            {
                GameGlobals.Adjust += 1;
            }
            while (GameGlobals.Adjust > 200)
            {
                GameGlobals.Adjust -= 1;
            }


            if (ScreenManager.inputManager.GPPressed(Buttons.A))
            {
                Action();
                GoPrevious();
            }
        }

        public delegate void SaveAction();
    }
}
