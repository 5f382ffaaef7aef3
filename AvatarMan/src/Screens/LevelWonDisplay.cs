/*
 * Draws the level-won progress panel. It shows a row of level markers, a walking toon that slides
 * toward the marker for the player's current level, the running point total, and this run set
 * against the stored best for the level. All of the animation happens inside Draw: each call moves
 * the toon 3 pixels and raises the alpha values, so the pace depends on how often Draw runs.
 * SetData supplies the run's points and captures the level that the run columns depend on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarBoom.Resources;
using AvatarBoom.Data;

namespace AvatarBoom.Screens
{
    /// <summary>
    /// The display on the level won screen that shows the level progress.
    /// </summary>
    public class LevelWonDisplay
    {
        private const int FIRST_LEVEL_X = 121;
        /// <summary>
        /// The span from the first marker to x = 1171 is split evenly among the levels. With 10
        /// levels, 1050 / 10 places the markers 105 pixels apart.
        /// </summary>
        private const int LEVEL_SPACE_X = (1171 - FIRST_LEVEL_X);

        public long levelPoints;

        private BoomScreen screen;

        private int levelCount;
        /// <summary>
        /// The toon starts at x = -50, off the left edge, and walks right until it reaches
        /// toonDestinationX.
        /// </summary>
        private int toonPositionX;
        private int toonDestinationX;
        /// <summary>
        /// Starts at DateTime's default value, so the first frame swap happens on the first moving
        /// call.
        /// </summary>
        private DateTime lastChangeTime;
        private int imageIndex;

        private Color backgroundColor;
        private Color markerPassedColor;
        private Color markerNotPassedColor;
        private Color toonColor;
        private Color titleColor;
        private Color textColor;
        private Color backTextColor;

        /// <summary>
        /// The level captured by SetData, which Draw compares with the player's current level.
        /// </summary>
        private int currentLevel;

        /// <summary>
        /// Initializes the LevelWonDisplay.
        /// </summary>
        /// <param name="screen">The screen that is visible in foreground.</param>
        public LevelWonDisplay(BoomScreen screen)
        {
            this.screen = screen;

            this.levelCount = LevelResources.GetLevelCount();

            // Initialize positions and colors
            this.toonPositionX = -50;
            // The division truncates before the multiply. With 10 levels, level 3 gives 121 + 105
            // × 3 = 436, the x of marker index 3. Without a current player the toon heads for x =
            // 500.
            this.toonDestinationX = GameData.CurrentPlayer != null ? FIRST_LEVEL_X + LEVEL_SPACE_X / LevelResources.GetLevelCount() * GameData.CurrentPlayer.CurrentLevel : 500;
            this.imageIndex = 1;

            this.backgroundColor = Color.White;
            // Every colour starts fully transparent and is faded in by Draw.
            this.backgroundColor.A = 0;

            this.markerPassedColor = Color.DarkOrange;
            this.markerPassedColor.A = 0;

            this.markerNotPassedColor = new Color(128, 32, 0);
            this.markerNotPassedColor.A = 0;

            this.toonColor = Color.White;
            this.toonColor.A = 0;

            this.titleColor = new Color(235, 86, 0);
            this.titleColor.A = 0;

            this.textColor = new Color(225, 126, 0);
            this.textColor.A = 0;

            this.backTextColor = Color.Black;
            this.backTextColor.A = 0;
        }

        /// <summary>
        /// Sets the data for the display.
        /// </summary>
        /// <param name="points">The points the player gained in the last level.</param>
        public void SetData(long points)
        {
            this.levelPoints = points;

            this.currentLevel = GameData.CurrentPlayer.CurrentLevel;
        }

        /// <summary>
        /// Draws the display.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["ProgressBackground"].texture, new Vector2(0, 110), null, this.backgroundColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            float x;
            for (int i = 0; i < LevelResources.GetLevelCount(); i++)
            {
                x = FIRST_LEVEL_X + i * (LEVEL_SPACE_X / LevelResources.GetLevelCount());
                // A marker takes the passed colour once the toon's x reaches it, so the markers
                // light up one by one as the toon walks.
                spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["ProgressLevelMarker"].texture, new Vector2(x, 230), null, x <= this.toonPositionX ? this.markerPassedColor : this.markerNotPassedColor, 0, GameGlobals.Globals.Instance.Textures["ProgressLevelMarker"].origin, 1, SpriteEffects.None, 0);
            }

            spriteBatch.Draw(GameGlobals.Globals.Instance.Textures["ProgressToon" + this.imageIndex].texture, new Vector2(this.toonPositionX, 184), null, this.toonColor, 0, GameGlobals.Globals.Instance.Textures["ProgressToon" + this.imageIndex].origin, 1, SpriteEffects.None, 0);

            // The total is the player's stored points plus the level info manager's total.
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"], "Points: " + (GameData.CurrentPlayer.CurrentPoints + this.screen.levelInfoManager.GetTotalPoints()), new Vector2(110, 100), titleColor, this.backTextColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1, 3);

            this.screen.DrawText(spriteBatch, "You win!", 1, 60);

            // If CurrentLevel has changed since SetData, both run columns are hidden while the
            // rest of the panel keeps drawing.
            if (this.currentLevel == GameData.CurrentPlayer.CurrentLevel)
            {
                DrawLevelInfo(spriteBatch, 110, this.levelPoints, this.screen.playerAvatar.stepsTaken, this.screen.timeTaken, false);

                // The best-run column appears only when GameData already holds a LevelInfo for
                // this level.
                if (GameData.Instance.LevelInfos.ContainsKey(GameData.CurrentPlayer.CurrentLevel))
                {
                    LevelInfo levelInfo = GameData.Instance.LevelInfos[GameData.CurrentPlayer.CurrentLevel];
                    DrawLevelInfo(spriteBatch, 680, levelInfo.Highscore, levelInfo.MinimumSteps, levelInfo.BestTime, true);
                }
            }

            // Change colors and position bit by bit
            if (this.toonPositionX < this.toonDestinationX)
            {
                // The step is not scaled by game time. For example, walking from -50 to 436 takes
                // 162 calls.
                this.toonPositionX += 3;

                // While the toon moves, it alternates between two walking frames at most once
                // every 200 ms. When it stops, frame 1 is forced.
                if ((DateTime.Now - this.lastChangeTime).TotalMilliseconds > 200)
                {
                    this.imageIndex = this.imageIndex == 1 ? 2 : 1;
                    this.lastChangeTime = DateTime.Now;
                }
            }
            else
            {
                this.imageIndex = 1;
            }

            if (this.backgroundColor.A < 255)
            {
                // Alpha is clamped before the cast to byte, so it cannot wrap. At 3 per call the
                // panel is fully opaque after 85 calls.
                this.backgroundColor.A = (byte)MathHelper.Min(255, this.backgroundColor.A + 3);
                this.markerNotPassedColor.A = (byte)MathHelper.Min(255, this.markerNotPassedColor.A + 3);
                this.markerPassedColor.A = (byte)MathHelper.Min(255, this.markerPassedColor.A + 3);
                this.toonColor.A = (byte)MathHelper.Min(255, this.toonColor.A + 3);
            }

            if (this.textColor.A < 255)
            {
                // Text fades in more slowly, at 2 per call. It reaches 254 after 127 calls and is
                // clamped to 255 on the next call.
                this.titleColor.A = (byte)MathHelper.Min(255, this.titleColor.A + 2);
                this.textColor.A = (byte)MathHelper.Min(255, this.textColor.A + 2);
                this.backTextColor.A = (byte)MathHelper.Min(255, this.backTextColor.A + 2);
            }
        }

        /// <summary>
        /// Draws the level info.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        /// <param name="positionX">The position to draw at.</param>
        /// <param name="points">The points obtained.</param>
        /// <param name="stepsTaken">The steps taken.</param>
        /// <param name="timeTaken">The time taken.</param>
        /// <param name="isHighscores">True, if the level info was retrived from the highscores.</param>
        public void DrawLevelInfo(SpriteBatch spriteBatch, int positionX, long points, int stepsTaken, TimeSpan timeTaken, bool isHighscores)
        {
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"], isHighscores ? "Best Run" : "Your Run", new Vector2(positionX, 240), this.titleColor, this.backTextColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1, 3);

            // The "##,0" format groups thousands and still prints 0 for zero points.
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"], (isHighscores ? "Max. Points" : "Points") + ": " + points.ToString("##,0"), new Vector2(positionX, 290), this.textColor, this.backTextColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1, 3);
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"], (isHighscores ? "Min. Steps" : "Steps") + ": " + stepsTaken, new Vector2(positionX, 330), this.textColor, this.backTextColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1, 3);
            // Seconds are shown with three decimals, so 83.4567 seconds prints as 83.457s.
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"], (isHighscores ? "Min. Time" : "Time") + ": " + String.Format("{0:N3}s", timeTaken.TotalSeconds), new Vector2(positionX, 370), this.textColor, this.backTextColor, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 1, 3);
        }

        /// <summary>
        /// Disposes the LevelWonDisplay.
        /// </summary>
        public void Dispose()
        {
            // Draw reads from the screen, so it must not be called after this.
            this.screen = null;
        }
    }
}
