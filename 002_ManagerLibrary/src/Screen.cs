using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Managers
{
	/// <summary>
	/// Screens displayed in the ScreenManager, may or may not take up
	/// the entire screen
	/// </summary>
	public abstract class Screen : IDisposable
	{
		#region Properties

		int x, y, width, height;
		bool active;
		bool drawing;
		Screen prevScreen;

        /// <summary>
        /// Previous screen to return to
        /// </summary>
		public Screen PreviousScreen {
			get { return prevScreen; }
			set { prevScreen = value; }
		} 

		/// <summary>
		/// Whether the screen is active or not
		/// </summary>
		public bool IsActive {
			get { return active; }
			set { active = value; }
		}

        /// <summary>
        /// Whether the screen should be Drawn
        /// </summary>
		public bool DrawScreen {
			get { return drawing; }
			set { drawing = value; }
		}

		#endregion		

        public Screen(int X, int Y, int Width, int Height)
		{
			x = X;
			y = Y;
			width = Width;
			height = Height;
			active = false;
		}

        public Screen()
        {
            active = false;
            drawing = false;
        }

		#region Methods
		
        /// <summary>
        /// Go back to previous screen
        /// </summary>
		public void GoPrevious()
		{
			// Requires PreviousScreen to be set. Inside ScreenManager.Update the removal waits
			// until the update ends, but Dispose runs at once.
			PreviousScreen.IsActive = true;
			PreviousScreen.DrawScreen = true;

			ScreenManager.RemoveScreen(this);
			Dispose();
		}

        /// <summary>
        /// Go back to a certain screen type
        /// </summary>
        /// <param name="ScreenType">Screen type to go back to</param>
		public void GoBackTo(Type ScreenType)
		{
			// Walks back through PreviousScreen, closing each screen, until it reaches a screen of
			// exactly ScreenType or one with no previous screen.
			if (!IsActive)
				return;
			if (ScreenType.GetMember("IsActive").Length == 0)
				return;
			if (GetType() == ScreenType)
				return;

			if (PreviousScreen != null)
			{
				GoPrevious();
				// PreviousScreen still points at the screen just reactivated, so the walk
				// continues from there and passes its IsActive check.
				PreviousScreen.GoBackTo(ScreenType);
			}
		}

        /// <summary>
        /// Draws the screen
        /// </summary>
		virtual public void Draw(GameTime gameTime)  { }

        /// <summary>
        /// Updates the Screen
        /// </summary>
        /// <param name="gameTime">GameTime of the screen</param>
		virtual public void Update(GameTime gameTime) { if(!IsActive) return; }

        /// <summary>
        /// Disposes of the screen (removes from memory)
        /// </summary>
		virtual public void Dispose()     { }

		#endregion
	}
}
