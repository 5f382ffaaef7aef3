/*
 * Moves a 3D avatar over BoomScreen's tile map, switching between a run animation and a random
 * stand pose. Walk takes the wanted X/Z speeds, blocks any axis that would enter a wall cell (map
 * value 1), nudges the avatar toward its cell's center and records when it last moved. Update
 * calls Stop after 100 ms without movement, recomputes the grid cell from Position and turns
 * Rotation.Y toward rotationTarget by at most 0.1 radians per update. Grid indices and cell
 * centers are derived from Position, so Position must be set before CalcGridPositions runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using CustomAvatarAnimation;
using AvatarBoom.Screens;

namespace AvatarBoom.Avatars
{
    public class GameAvatar : Avatar
    {
        #region Constants
                
        /// <summary>
        /// Offsets added to world X and Z before dividing by BoomScreen.GRID_SIZE to get the grid
        /// column and line; InsideBlock and CalcGridPositions subtract them again to get a cell's
        /// world center.
        /// </summary>
        const float ADJUST_X = 295;
        const float ADJUST_Z = 95;

        #endregion

        #region Enumerated Types

        public enum State { Normal, Dying }

        #endregion

        #region Members

        public BoomScreen screen;

        /// <summary>
        /// Grid cell under the avatar and that cell's world center, refreshed by CalcGridPositions
        /// in the constructor and on each Update; Walk and CalcCenterDirection read them.
        /// </summary>
        public int gridLine;
        public int gridCol;
        public float centerX;
        public float centerZ;

        public State state;

        /// <summary>
        /// Set only by a Walk that actually moves; it starts at DateTime.MinValue, so the first
        /// Update outside LevelWon already calls Stop and picks a stand pose.
        /// </summary>
        protected DateTime lastWalkTime;
        protected float rotationTarget;
        protected AvatarDescription desc;
        
        protected CustomAvatarAnimationPlayer runAnimation;
        protected CustomAvatarAnimationPlayer dyingAnimation;
        /// <summary>
        /// Stand pose chosen by Stop; null means the next Stop picks a new one, which happens after
        /// Walk starts the run animation.
        /// </summary>
        protected AvatarAnimationPreset? standPreset;
        /// <summary>
        /// Selects which stretch of the run animation Update speeds up: 0 for 220–360 ms, 1 for
        /// 540–640 ms.
        /// </summary>
        protected int currentAnimation;
        protected bool isWalking;

        #endregion

        #region Constructors

        public GameAvatar(AvatarDescription desc, BoomScreen screen, int gridX, int gridY)
            : base(desc)
        {
            this.desc = desc;
            this.screen = screen;

            CustomAvatarAnimationData data = screen.game.Content.Load<CustomAvatarAnimationData>(@"AnimationData/AvatarAnimationPack/Run");
            runAnimation = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);
            data = screen.game.Content.Load<CustomAvatarAnimationData>(@"AnimationData/AvatarAnimationPack/Faint");
            dyingAnimation = new CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes);

            standPreset = null;
            // Rotation and target both start at π, so no turn happens until Walk sets a new
            // target.
            Rotation = new Vector3(0, MathHelper.Pi, 0);
            rotationTarget = MathHelper.Pi; 

            // CalcGridPositions must follow so gridLine, gridCol and the cell center are valid
            // before the first Walk.
            CalcRealPosition(gridX, gridY, out Position); 
            CalcGridPositions();

            state = State.Normal;
            currentAnimation = 0;
            isWalking = false;
        }

        #endregion

        protected void CalcRealPosition(int gridX, int gridY, out Vector3 Position)
        {
            // X and Z grow by GRID_SIZE per grid step from -290 and -102; Y depends on height,
            // e.g. Height 0 gives -20 and Height 2 gives 2*10-35 = -15.
            Position = new Vector3(-290 + (gridX * BoomScreen.GRID_SIZE), desc.Height == 0 ? -20 : (desc.Height * 10) - 35, -102 + (gridY * BoomScreen.GRID_SIZE));
        }

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Milliseconds is only the millisecond part of the TimeSpan, not its total. While the
            // run position is past 220 and below 360 ms, the elapsed time is added once more, so
            // that stretch gets an extra frame of advance each update; reaching 360 switches to
            // the second stretch.
            if (currentAnimation == 0 && runAnimation.CurrentPosition.Milliseconds > 220)
            {
                if (runAnimation.CurrentPosition.Milliseconds < 360)
                {
                    runAnimation.CurrentPosition += gameTime.ElapsedGameTime;
                }
                else
                {
                    currentAnimation = 1;
                }
            }

            // Same for 540–640 ms; reaching 640 switches back, so the two stretches alternate.
            if (currentAnimation == 1 && runAnimation.CurrentPosition.Milliseconds > 540)
            {
                if (runAnimation.CurrentPosition.Milliseconds < 640)
                {
                    runAnimation.CurrentPosition += gameTime.ElapsedGameTime;
                }
                else
                {
                    currentAnimation = 0;
                }
            }

            // 100 ms without a moving Walk drops the avatar to its stand pose; a dying avatar or a
            // won level keeps its current animation.
            if (screen.CurrentState != BoomScreen.State.LevelWon
                && state == State.Normal && (DateTime.Now - lastWalkTime).TotalMilliseconds >= 100)
            {
                Stop();
            }


            CalcGridPositions();

            if (screen.CurrentState != BoomScreen.State.LevelWon)
            {
                // WrapAngle keeps the difference in [-π, π], so the turn takes the short way:
                // target π from -3.0 wraps to about -0.14, turning -0.1 and then -0.04 to reach
                // -π.
                float diff = MathHelper.WrapAngle(rotationTarget - Rotation.Y);

                if (diff < 0)
                {
                    Rotation.Y -= MathHelper.Min(0.1f, -diff);
                }
                else if (diff > 0)
                {
                    Rotation.Y += MathHelper.Min(0.1f, diff);
                }
            }
        }

        public override void Draw()
        {
            base.Draw();

            // View and projection are copied from the screen on every draw, and Scale is fixed at
            // 70.
            View = screen.viewMatrix;
            Projection = screen.projectionMatrix;

            Scale = 70f;
        }

        #endregion        

        #region Game Operations
        
        private bool InsideBlock(int blockGridLine, int blockGridCol)
        {
            // World X/Z center of cell (line, col), the inverse of CalcGridPositions; true only
            // for a wall cell whose center lies within 35 units of the avatar.
            Vector2 blockCenter = new Vector2(blockGridCol * BoomScreen.GRID_SIZE - ADJUST_X, blockGridLine * BoomScreen.GRID_SIZE - ADJUST_Z);
            Vector2 myPosition = new Vector2(blockCenter.X - Position.X, blockCenter.Y - Position.Z);
            return screen.currentLevel.map[blockGridLine, blockGridCol] == 1 && myPosition.Length() < 35f;
        }

        public virtual void Walk(ref float speedX, ref float speedZ)
        {
            bool horizontalFree = false;
            bool verticalFree = false;
            Vector2 centerDirection = Vector2.Zero;

            // Filled before the speeds change, so it points from the current Position to the
            // current cell's center.
            CalcCenterDirection(ref centerDirection);

            // Being within 35 units of any of the eight neighboring wall centers zeroes both
            // speeds, so only the centering nudge below can still move the avatar.
            if (InsideBlock(gridLine - 1, gridCol - 1) 
                || InsideBlock(gridLine - 1, gridCol)
                || InsideBlock(gridLine - 1, gridCol + 1)
                || InsideBlock(gridLine + 1, gridCol - 1)
                || InsideBlock(gridLine + 1, gridCol)
                || InsideBlock(gridLine + 1, gridCol + 1)
                || InsideBlock(gridLine, gridCol - 1)
                || InsideBlock(gridLine, gridCol + 1))
            {
                horizontalFree = false;
                verticalFree = false;
                speedX = 0;
                speedZ = 0;
            }
            else
            {
                // Each axis moves only toward a non-wall neighbor; a zero speed also lands in the
                // else branch and stays zero, which leaves that axis open to centering.
                if((speedX < 0 && screen.currentLevel.map[gridLine, gridCol - 1] != 1)
                    || (speedX > 0 && screen.currentLevel.map[gridLine, gridCol + 1] != 1))
                {
                    horizontalFree = true;
                }
                else
                {
                    speedX = 0;
                }

                if ((speedZ < 0 && screen.currentLevel.map[gridLine - 1, gridCol] != 1)
                    || (speedZ > 0 && screen.currentLevel.map[gridLine + 1, gridCol] != 1))
                {
                    verticalFree = true;
                }
                else
                {
                    speedZ = 0;
                }
            }
                        
            // The heading is taken before centering is added, so the nudge doesn't turn the
            // avatar; speedZ 1 gives Atan2(-1, 0) - π/2 = -π, the starting facing, and speedX 1
            // gives -π/2.
            if (speedX != 0 || speedZ != 0)
                rotationTarget = (float)Math.Atan2(-speedZ, speedX) - MathHelper.PiOver2;

            // Diagonal moves are scaled by 0.6: speeds of 2 and 2 become 1.2 and 1.2, a length of
            // about 1.7 instead of 2.8.
            if (speedX != 0 && speedZ != 0)
            {
                speedX = speedX * 0.6f;
                speedZ = speedZ * 0.6f;
            }

            // The unit vector toward the center is added only on blocked axes that are at least 1
            // unit off center, pulling the avatar into line with corridors.
            if (centerDirection != Vector2.Zero)
            {
                centerDirection.Normalize();

                if (!horizontalFree && MathHelper.Distance(centerX, Position.X) >= 1)
                {
                    speedX += centerDirection.X;
                }

                if (!verticalFree && MathHelper.Distance(centerZ, Position.Z) >= 1)
                {
                    speedZ += centerDirection.Y;
                }
            }
                        
            // The run animation starts only when it isn't already playing, so it isn't reset every
            // frame; clearing standPreset makes the next Stop pick a new pose.
            if ((speedX != 0 || speedZ != 0) && (CurrentAnimationType != AnimationType.CustomAnimationXNA || ((CustomAvatarAnimationData)currentXNACustomAnimation).Name != runAnimation.Name))
            {
                StartAnimation(runAnimation, true);
                standPreset = null;
            }

            Position.X += speedX;
            Position.Z += speedZ;

            if (speedX != 0 || speedZ != 0)
            {
                lastWalkTime = DateTime.Now;
            }

            // Set even when both speeds end at zero; Stop clears it once Update sees 100 ms
            // without movement.
            isWalking = true;
        }

        protected virtual void CalcCenterDirection(ref Vector2 direction)
        {
            // Each component is set only if a wall lies on that axis beside the current cell;
            // otherwise it keeps the caller's zero and no centering happens on that axis.
            if (screen.currentLevel.map[gridLine, gridCol - 1] == 1 || screen.currentLevel.map[gridLine, gridCol + 1] == 1)
            {
                direction.X = centerX - Position.X;
            }

            if (screen.currentLevel.map[gridLine - 1, gridCol] == 1 || screen.currentLevel.map[gridLine + 1, gridCol] == 1)
            {
                direction.Y = centerZ - Position.Z;
            }
        }
        
        public void Stop()
        {
            // The preset is parsed from "Stand" plus Random.Next(8) and kept until Walk clears it.
            if (!standPreset.HasValue)
            {
                standPreset = (AvatarAnimationPreset)Enum.Parse(typeof(AvatarAnimationPreset),
                    "Stand" + GameGlobals.Globals.Instance.Random.Next(8), true);
            }

            // Comparing first avoids restarting the stand animation on every Update.
            if (currentAnimationPreset != standPreset)
            {
                StartAnimation(standPreset.Value, true);
            }

            // Freezing the target at the current angle ends any turn in progress.
            rotationTarget = Rotation.Y;
            isWalking = false;
        }

        protected void CalcGridPositions()
        {
            // Ajustes necessários de acordo com a posição do mapa na cena.

            gridLine = (int)((Position.Z + ADJUST_Z) / BoomScreen.GRID_SIZE + 0.5f);            
            // As with gridLine above, adding 0.5 before the cast rounds to the nearest index for
            // non-negative values: (Position.X + 295) / GRID_SIZE = 3.6 gives column 4, 3.4 gives
            // 3.
            gridCol = (int)((Position.X + ADJUST_X) / BoomScreen.GRID_SIZE + 0.5f);

            // Walk's centering pulls toward this center, and InsideBlock uses the same formula.
            centerX = gridCol * BoomScreen.GRID_SIZE - ADJUST_X; 
            centerZ = gridLine * BoomScreen.GRID_SIZE - ADJUST_Z;
        }
        #endregion
    }
}
