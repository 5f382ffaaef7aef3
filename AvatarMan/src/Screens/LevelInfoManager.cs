/*
 * Draws the level's side panel: tiles left, steps taken and points. It also animates a "+N" popup
 * for points earned during the level. AddPoints queues amounts, with a combo multiplier for quick
 * successive adds. Update runs a fade-in, fade-out cycle that moves the oldest queued amount into
 * Points once its popup has faded. Draw shows the saved player points plus Points, so queued
 * amounts appear in the total only after their popup ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBoom.Screens
{
    public class LevelInfoManager
    {
        #region Enum: State
        public enum State { Inactive, FadingIn, FadingOut }
        #endregion

        #region Fields
        private BoomScreen screen;

        private long points;
        /// <summary>
        /// A queue of at most two amounts waiting to be shown; the first is the one on screen.
        /// </summary>
        private List<int> pointsToAdd;

        private Color addPointsTextColor;
        private Color bgAddPointsTextColor;
        // Used for combo adds of points
        private DateTime lastPointsAddTime;
        /// <summary>
        /// Multiplier applied to the next add: 1 after a pause, then 3, 5 and so on.
        /// </summary>
        private int pointsCombo;

        private State pointsState;
        private State timeState;

        private Color textColor;

        public float ADD_TIME = 3000;
        #endregion

        #region Properties
        public long Points
        {
            get { return points; }
            set { points = value; }
        }

        public State PointsState
        {
            get { return pointsState; }
            set { pointsState = value; }
        }

        public State TimeState
        {
            get { return timeState; }
            set { timeState = value; }
        }
        #endregion

        #region Constructor
        public LevelInfoManager(BoomScreen screen)
        {
            this.screen = screen;

            Points = 0;
            pointsToAdd = new List<int>();

            // The popup text starts fully transparent, so its first fade-in ramps from 0.
            addPointsTextColor = new Color(255, 86, 0, 0);

            bgAddPointsTextColor = Color.Black;

            pointsCombo = 1;

            textColor = new Color(225, 126, 0, 255);

            PointsState = State.Inactive;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Example: three adds of 10, each within two seconds of the one before, queue 10, 30 and
        /// 50. The first add always gets combo 1, since the unset last time is far in the past.
        /// </summary>
        public void AddPoints(int points)
        {
            // If last point add was at most two seconds ago, make a combo
            if ((DateTime.Now - lastPointsAddTime).TotalMilliseconds <= 2000)
                pointsCombo += 2;
            else
                pointsCombo = 1;

            // Once two amounts wait, later adds are merged into the last one instead of
            // lengthening the queue.
            if (pointsToAdd.Count < 2)
                pointsToAdd.Add(points * pointsCombo);
            else
                pointsToAdd[pointsToAdd.Count - 1] = pointsToAdd[pointsToAdd.Count - 1] + points * pointsCombo;

            lastPointsAddTime = DateTime.Now;
        }

        /// <summary>
        /// Updates the color, transparency and the points according to fading according
        /// to the states they are in
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            // Calculates the total points (real points and points to add) and makes
            // the points fade out
            switch (PointsState)
            {
                // Each queued amount goes through Inactive, FadingIn, FadingOut and back to
                // Inactive, one amount at a time.
                case State.Inactive:
                    if (pointsToAdd.Count > 0)
                        PointsState = State.FadingIn;
                    break;
                case State.FadingIn:
                    // Rising by 8 from 0, the alpha hits the 255 cap after 32 updates.
                    addPointsTextColor.A = (byte)MathHelper.Min(addPointsTextColor.A + 8, 255);
                    bgAddPointsTextColor.A = (byte)MathHelper.Min(bgAddPointsTextColor.A + 8, 255);

                    if (addPointsTextColor.A == 255)
                        PointsState = State.FadingOut;
                    break;
                case State.FadingOut:
                    // Falling by 10 from 255, the alpha reaches 0 after 26 updates.
                    addPointsTextColor.A = (byte)MathHelper.Max(addPointsTextColor.A - 10, 0);
                    bgAddPointsTextColor.A = (byte)MathHelper.Max(bgAddPointsTextColor.A - 10, 0);


                    if (addPointsTextColor.A == 0)
                    {
                        // The amount counts toward Points only when its popup has fully faded out.
                        Points += pointsToAdd[0];
                        pointsToAdd.RemoveAt(0);

                        PointsState = State.Inactive;
                    }
                    break;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Nothing is drawn once the level is won.
            if (screen.CurrentState == BoomScreen.State.LevelWon)
                return;

            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                "Tiles left", new Vector2(130, 70), textColor, Color.Black, 0, Vector2.Zero, 0.45f,
                SpriteEffects.None, 1, 2);
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                screen.tilesLeft.ToString(), new Vector2(130, 100), textColor, Color.Black, 0, Vector2.Zero, 0.5f,
                SpriteEffects.None, 1, 2);

            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                "Steps taken", new Vector2(130, 150), textColor, Color.Black, 0, Vector2.Zero, 0.45f,
                SpriteEffects.None, 1, 2);
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                screen.playerAvatar.stepsTaken.ToString(), new Vector2(130, 180), textColor, Color.Black, 0, Vector2.Zero, 0.5f,
                SpriteEffects.None, 1, 2);

            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                "Points", new Vector2(130, 230), textColor, Color.Black, 0, Vector2.Zero, 0.45f,
                SpriteEffects.None, 1, 2);

            // Formats with group separators, for example 1234567 as "1,234,567", and excludes
            // amounts still queued.
            string totalPointsString = (Data.GameData.CurrentPlayer.CurrentPoints + Points).ToString("##,0");

            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                totalPointsString,
                new Vector2(130, 260), textColor, Color.Black, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1, 2);

            // The total is drawn at scale 0.5, so half its measured width plus 140 puts the popup
            // just right of the number.
            if (pointsToAdd.Count > 0)
                GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"],
                    "+" + pointsToAdd[0], new Vector2(GameGlobals.Globals.Instance.Fonts["LevelInfo"].MeasureString(totalPointsString).X * 0.5f + 140, 275),
                    addPointsTextColor, bgAddPointsTextColor, 0, Vector2.Zero, 0.3f, SpriteEffects.None, 1, 1);
        }

        /// <summary>
        /// Unlike the displayed total, this includes amounts still in the queue.
        /// </summary>
        public long GetTotalPoints()
        {
            long total = Points;

            foreach (int value in pointsToAdd)
                total += value;

            return total;
        }
        #endregion
    }
}
