using System;

namespace AvatarBoom.Data
{
    /// <summary>
    /// The bests of a level: the most points, the fewest steps and the shortest time.
    /// </summary>
    public class LevelInfo
    {
        #region Properties
        /// <summary>
        /// The most points of a run of the level.
        /// </summary>
        public long Highscore { get; set; }

        /// <summary>
        /// The fewest steps of a run of the level.
        /// </summary>
        public int MinimumSteps { get; set; }

        /// <summary>
        /// The shortest time of a run of the level.
        /// </summary>
        public TimeSpan BestTime { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the LevelInfo.
        /// </summary>
        /// <param name="highscore">The most points.</param>
        /// <param name="minimumSteps">The fewest steps.</param>
        /// <param name="bestTime">The shortest time.</param>
        public LevelInfo(long highscore, int minimumSteps, TimeSpan bestTime)
        {
            // The properties have public setters, so GameData.CheckLevelInfo can update a stored
            // instance in place. No values are checked here.
            Highscore = highscore;
            MinimumSteps = minimumSteps;
            BestTime = bestTime;
        }
        #endregion
    }
}
