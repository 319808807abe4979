using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Managers
{
    /// <summary>
    /// Manages the music, shuffling it and playing it
    /// </summary>
    public static class MusicManager
    {
        private struct SongData
        {
            public string File;
            public string Title;
            public string Artist;
        }

        private static List<SongData> Songs = new List<SongData>(10);
        private static Random Rnd = new Random();
        private static bool showNotify = true;
        private static Texture2D notifyTexture;
        private static Vector2 notifyPosition = Vector2.Zero;
        private static Vector2 titleOffset;
        private static Vector2 artistOffset;
        private static Color titleColor;
        private static Color artistColor;
        private static bool notifyVisible = false;
        private static float elapsedTime;
        private static bool SongLoading = false;
        private static bool FirstSong = true;
        private static float notifyTime = 3500; //time in miliseconds

        private static ContentManager content;
        private static SpriteFont fnt;

        private static SongData playingSong; //song thats currently playing

        public static bool ForceFirstSong { set { FirstSong = value; } }

        public static Color ArtistColor { set { artistColor = value; } }
        public static Color TitleColor { set { titleColor = value; } }

        /// <summary>
        /// Sets whether to show the Notify Screen when song is played
        /// </summary>
        public static bool ShowNotify { set { showNotify = value; } }

        /// <summary>
        /// Sets the screen position of the notify bubble
        /// </summary>
        public static Vector2 NotifyPosition { set { notifyPosition = value; } }

        /// <summary>
        /// How long to show the notify bubble when song is sarted
        /// </summary>
        public static float NotifyTime { set { notifyTime = value; } }

        /// <summary>
        /// Stores the content manager and sets the default position, colors and
        /// text offsets of the notify bubble
        /// </summary>
        public static void Initialize(ContentManager c)
        {
            content = c;
            Rectangle safeRect = ScreenManager.graphManager.Viewport.TitleSafeArea;
            notifyPosition = new Vector2(640, safeRect.Top+25);
            titleColor = Color.Green;
            artistColor = Color.Yellow;
            titleOffset = new Vector2(200, 20);
            artistOffset = new Vector2(200, 60);
        }

        /// <summary>
        /// Loads the content necessary to draw the notify bubble
        /// </summary>
        public static void LoadContent()
        {
            PictureManager.AddPicture("ScreenImages/Notify", "Notify");
            notifyTexture = PictureManager.GetPicture("Notify");
            fnt = content.Load<SpriteFont>("Fonts/NotifyFont");
        }

        public static void ForceNext()
        {
            // Stopping is enough to skip a song, because Update starts a new one whenever the
            // player is Stopped. Skipped while a song is starting so that start is not cut off.
            if (!SongLoading)
            {
                if (MediaPlayer.GameHasControl)
                    if (MediaPlayer.State == MediaState.Playing)
                        MediaPlayer.Stop();
            }
        }

        public static void AddSong(string FileName, string Title, string Artist)
        {
            SongData song = new SongData();
            song.File = FileName;
            song.Title = Title;
            song.Artist = Artist;
            Songs.Add(song);
        }

        /// <summary>
        /// Starts a new song when the player has stopped and shows or hides
        /// the notify bubble
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            // Only the Milliseconds part of the frame time is added, so a 1.2 second frame adds
            // 200. The counter keeps running while the bubble is hidden and is reset only when it
            // is shown.
            elapsedTime += gameTime.ElapsedGameTime.Milliseconds;

            if (notifyVisible)
            {
                if (elapsedTime >= notifyTime)
                {
                    notifyVisible = false;
                }
            }
            
            // With no songs, or while the game lacks control of the media player, nothing is
            // started.
            if (Songs.Count > 0 && !SongLoading)
                if (MediaPlayer.GameHasControl)
                    if (MediaPlayer.State == MediaState.Stopped)
                    {
                        int song; //song to play this round

                        // The first song is always index 0. ForceFirstSong can set this again.
                        if (FirstSong)
                        {
                            song = 0;
                            FirstSong = false;
                        }
                        else
                        {
                            // Any index from 0 to Count - 1, so the same song can come twice in a
                            // row.
                            song = Rnd.Next(Songs.Count);
                        }
                        Song s;
                        s = content.Load<Song>(Songs[song].File);
                        playingSong = Songs[song];
                        SongLoading = true;
                        MediaPlayer.Play(s);
                        // Repeating must stay off: the song has to end in Stopped so the next
                        // Update picks another one.
                        MediaPlayer.IsRepeating = false;
                    }
            // SongLoading stays set until the player reports Playing or Paused. Until then no new
            // song is picked and ForceNext does nothing, so the Stopped state seen just after Play
            // cannot start a second song.
            if (SongLoading)
            {
                if (MediaPlayer.State == MediaState.Playing || MediaPlayer.State == MediaState.Paused)
                {
                    SongLoading = false;
                    if (showNotify)
                    {
                        elapsedTime = 0;
                        notifyVisible = true;
                    }
                }
            }
        }

        public static void Draw()
        {
            if (!notifyVisible) return; //only draw notify screen when visible
            // Draw calls before LoadContent return without drawing.
            if(notifyTexture == null || fnt == null) return; //make sure all Draw() calls are placed after LoadContent()

            SpriteBatch sb = ScreenManager.spriteBatch;

            sb.Begin();
            Vector2 Position = notifyPosition;
            // notifyPosition is the bubble's centre. Integer halving, so a width of 401 shifts by
            // 200.
            Position.X = Position.X - notifyTexture.Width / 2;
            Position.Y = Position.Y - notifyTexture.Height / 2;
            sb.Draw(notifyTexture, Position, Color.White);

            //write title
            Vector2 titlePosition = Position;
            titlePosition += titleOffset;
            // The text is centred on the offset point. It is then cut to whole pixels, so 12.7
            // becomes 12.
            titlePosition -= fnt.MeasureString(playingSong.Title) / 2;
            titlePosition.X = (int)titlePosition.X;
            titlePosition.Y = (int)titlePosition.Y;
            sb.DrawString(fnt, playingSong.Title, titlePosition, titleColor);

            //write artist
            Vector2 artistPosition = Position;
            artistPosition += artistOffset;
            artistPosition -= fnt.MeasureString(playingSong.Artist) / 2;
            artistPosition.X = (int)artistPosition.X;
            artistPosition.Y = (int)artistPosition.Y;
            sb.DrawString(fnt, playingSong.Artist, artistPosition, artistColor);

            sb.End();
        }
    }
}
