/*
 * Drives an enemy on the game grid, in one of two modes. At first it walks a looping list of
 * waypoints. Once it stands on a pressed tile of map value 3 it becomes free and picks its own
 * targets, either the far end of a straight corridor or a move toward the player. Reset must run
 * before Update, because Update reads the path and the targets that Reset sets. Each Update also
 * reads the shared screen map and the player's cell, and it ends the level when the enemy reaches
 * the player.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarBoom.Avatars
{
    public class EnemyAvatar : GameAvatar
    {
        #region Fields
        /// <summary>
        /// Waypoints in grid coordinates, with X as the column and Y as the line, since Update
        /// compares them with gridCol and gridLine; after the last point the walk returns to the
        /// first.
        /// </summary>
        public Vector2[] path;
        /// <summary>
        /// Index of the waypoint the enemy is walking away from; the target is the following one.
        /// </summary>
        private int pathIndex;
        /// <summary>
        /// Counts the updates spent standing on the target waypoint's cell before the target
        /// advances.
        /// </summary>
        private int pathPointIterations;

        /// <summary>
        /// Target cell while free; when the enemy reaches it, Update picks a new one.
        /// </summary>
        private int nextGridCol;
        private int nextGridLine;

        private float speed;

        /// <summary>
        /// False means the enemy follows the path. True means it chooses its own targets, and only
        /// enemies in this mode are reported by EnemyIn.
        /// </summary>
        private bool isFree;
        #endregion

        #region Constructor
        public EnemyAvatar(AvatarDescription desc, Screens.BoomScreen screen)
            : base(desc, screen, 0, 0)
        {
        }
        #endregion

        #region Methods
        public void Reset(int gridX, int gridY, Vector2[] path)
        {
            this.path = path;

            pathIndex = 0;
            speed = 1.2f;

            CalcRealPosition(gridX, gridY, out Position);
            CalcGridPositions();

            // Select a direction to take
            nextGridCol = gridCol;
            // The target equals the current cell, so the first free update gets a zero direction
            // and picks a new target at once.
            nextGridLine = gridLine;

            isFree = false;
        }

        /// <summary>
        /// Tells if there is an enemy in a square
        /// </summary>
        /// <param name="gridLine"></param>
        /// <param name="gridCol"></param>
        /// <returns></returns>
        public bool EnemyIn(int gridLine, int gridCol)
        {
            // Other enemies still on their path are ignored, as is this one, so only free enemies
            // occupy cells here.
            foreach (EnemyAvatar enemy in screen.enemyAvatars)
                if (enemy != this && enemy.isFree && enemy.gridLine == gridLine && enemy.gridCol == gridCol)
                    return true;

            return false;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Changes the speed
            if (screen.currentLevel.map[gridLine, gridCol] == 2 && screen.mapSquares[gridLine, gridCol].Pressed && speed == 1.2f)
            {
                // Checking for the speed 1.2 makes the speed-up and its sound happen once per
                // Reset, not on every frame spent on the tile.
                speed = 3;
                GameGlobals.Globals.Instance.PlayFX("EnemySpeedChange", 0.7f);
            }
            // Changes the behavior
            else if (screen.currentLevel.map[gridLine, gridCol] == 3 && screen.mapSquares[gridLine, gridCol].Pressed && !isFree)
            {
                // Nothing in this class sets isFree back to false except Reset.
                isFree = true;
                GameGlobals.Globals.Instance.PlayFX("EnemyFreeChange", 0.7f);
            }

            if (isFree)
            {
                Vector2 direction = new Vector2(nextGridCol - gridCol, nextGridLine - gridLine);
                // A zero vector has no length to divide by, so Normalize is skipped when the enemy
                // already stands on its target.
                if (direction != Vector2.Zero)
                    direction.Normalize();
                direction *= speed;

                // Walk moves on the X/Z floor plane, so the grid direction's Y becomes the z step.
                float x = direction.X;
                float z = direction.Y;

                Walk(ref x, ref z);

                // A new target is chosen only on arrival. First the code measures how far the
                // enemy can run straight in each of the four directions.
                if (gridCol == nextGridCol && gridLine == nextGridLine)
                {
                    // Searches for the something around the enemy
                     // Left
                    int left = gridCol - 1;
                    // This scan stops on the last open cell before a 1, or on the first cell whose
                    // line above or below is not 1, which is a side opening. Example: enemy at
                    // column 5, a 1 at column 2, and columns 3 and 4 closed above and below; the
                    // scan gives left = 3.
                    while (left > 0)
                    {
                        if (screen.currentLevel.map[gridLine, left] == 1)
                        {
                            left++;
                            break;
                        }

                        if (screen.currentLevel.map[gridLine - 1, left] != 1 || screen.currentLevel.map[gridLine + 1, left] != 1)
                            break;

                        left--;
                    }
                    // Keeps the result off column 0 when the scan runs to the edge.
                    if (left == 0) left = 1;

                    // Right
                    int right = gridCol + 1;
                    // Mirrors the left scan toward higher columns, stopping short of the array's
                    // upper bound.
                    while (right < screen.currentLevel.map.GetUpperBound(1))
                    {
                        if (screen.currentLevel.map[gridLine, right] == 1)
                        {
                            right--;
                            break;
                        }

                        if (screen.currentLevel.map[gridLine - 1, right] != 1 || screen.currentLevel.map[gridLine + 1, right] != 1)
                            break;

                        right++;
                    }
                    if (right == screen.currentLevel.map.GetUpperBound(1)) right = screen.currentLevel.map.GetUpperBound(1) - 1;

                    // Down
                    int down = gridLine + 1;
                    // Same scan along lines, looking at the columns on either side of the enemy
                    // for openings.
                    while (down < screen.currentLevel.map.GetUpperBound(0))
                    {
                        if (screen.currentLevel.map[down, gridCol] == 1)
                        {
                            down--;
                            break;
                        }

                        if (screen.currentLevel.map[down, gridCol - 1] != 1 || screen.currentLevel.map[down, gridCol + 1] != 1)
                            break;

                        down++;
                    }
                    if (down == screen.currentLevel.map.GetUpperBound(0)) down = screen.currentLevel.map.GetUpperBound(0) - 1;

                    // Up
                    int up = gridLine - 1;
                    while (up > 0)
                    {
                        if (screen.currentLevel.map[up, gridCol] == 1)
                        {
                            up++;
                            break;
                        }

                        if (screen.currentLevel.map[up, gridCol - 1] != 1 || screen.currentLevel.map[up, gridCol + 1] != 1)
                            break;

                        up--;
                    }
                    if (up == 0) up = 1;
                    
                    // Next(6) returns 0 to 5. Values 4 and 5 run to a corridor end, and the other
                    // four values chase the player.
                    switch (GameGlobals.Globals.Instance.Random.Next(6))
                    { // Randomly chooses a direction to follow
                        // If the enemy already stands at both ends, the target stays the same and
                        // a new choice is made on the next update.
                        case 4:
                            // Runs to one of the ends of the row
                            if (gridCol != left)
                                nextGridCol = left;
                            else if (gridCol != right)
                                nextGridCol = right;
                            break;
                        case 5:
                            // Runs to one of the ends of the column
                            if (gridLine != down)
                                nextGridLine = down;
                            else if (gridLine != up)
                                nextGridLine = up;
                            break;
                        default:
                            // Tracks the player
                            float playerDistCol = screen.playerAvatar.gridCol - gridCol;
                            float playerDistLine = screen.playerAvatar.gridLine - gridLine;
                            // Chases along the axis where the player is farther, and ties go to
                            // the vertical branch. Example: with the player 4 columns right and 1
                            // line up, 4 > 1, so the enemy runs to the right end unless it is
                            // already there.
                            if (Math.Abs(playerDistCol) > Math.Abs(playerDistLine))
                            {
                                // When the preferred way is blocked, the code falls back to the
                                // other axis, and the last else sets a target even if it equals
                                // the current cell.
                                if (playerDistCol > 0 && gridCol != right)
                                    nextGridCol = right;
                                else if (playerDistCol < 0 && gridCol != left)
                                    nextGridCol = left;
                                else if (playerDistLine < 0 && gridLine != up)
                                    nextGridLine = up;
                                else
                                    nextGridLine = down;
                            }
                            else
                            {
                                if (playerDistLine < 0 && gridLine != up)
                                    nextGridLine = up;
                                else if (playerDistLine > 0 && gridLine != down)
                                    nextGridLine = down;
                                else if (playerDistCol >= 0 && gridCol != right)
                                    nextGridCol = right;
                                else
                                    nextGridCol = left;
                            }
                            break;
                    }
                }
            }
            else
            {
                // Seeks for the last point
                int nextPathIndex = (pathIndex < path.Length - 1 ? pathIndex + 1 : 0);
                // The index wraps, so with 3 waypoints and pathIndex 2 the enemy heads back to
                // waypoint 0.
                Vector2 direction = path[nextPathIndex] - path[pathIndex];
                direction.Normalize();
                direction *= speed;

                float x = direction.X;
                float z = direction.Y;

                Walk(ref x, ref z);

                // A waypoint counts as reached when the grid cell matches, not the exact position.
                if (gridCol == path[nextPathIndex].X && gridLine == path[nextPathIndex].Y)
                {
                    // The wait lasts while the count is below 4 * speed: 4.8 at base speed means 5
                    // updates, and at speed 3 it means 12 updates.
                    pathPointIterations++;
                    // Walks with the player boost a little longer
                    if (pathPointIterations >= 4 * speed)
                    {
                        pathIndex = nextPathIndex;
                        pathPointIterations = 0;
                    }
                }
            }

            // Tests if the player was caught
            if (gridLine == screen.playerAvatar.gridLine && gridCol == screen.playerAvatar.gridCol)
            {
                // A shared cell alone is not enough; the distance is measured on the X/Z floor
                // plane and must be under 35.
                Vector2 dist = new Vector2(
                    Position.X - screen.playerAvatar.Position.X,
                    Position.Z - screen.playerAvatar.Position.Z);

                if (dist.Length() < 35)
                {
                    screen.CurrentState = Screens.BoomScreen.State.LevelLost;
                    screen.EndMessage = "You were caught.";
                }
            }
        }

        /// <summary>
        /// Gives the vector from the current position to the cell center on the X/Z plane, with Z
        /// stored in Y.
        /// </summary>
        protected override void CalcCenterDirection(ref Vector2 direction)
        {
            direction.X = centerX - Position.X;
            direction.Y = centerZ - Position.Z;
        }
        #endregion
    }
}
