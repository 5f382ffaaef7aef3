/*
 * Runs a 3-by-3 set of floor pieces that rise from one grid cell. Initialize places all nine
 * around the cell, Update advances them, and Render draws them.
 */
using System;
using Microsoft.Xna.Framework;

namespace AvatarBoom.Screens
{
    public class FloorAnimation
    {
        #region Enum: State
        public enum State { Inactive, Rising }
        #endregion

        private FloorAnimationPiece[,] pieces;

        private BoomScreen screen;

        public FloorAnimation(BoomScreen screen)
        {
            this.screen = screen;
            // Indexed as [column offset, line offset]; every slot is filled here, so Initialize
            // and Update never meet null.
            pieces = new FloorAnimationPiece[3, 3];

            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    pieces[j, i] = new FloorAnimationPiece(screen, Vector3.Zero);
        }

        public void Initialize(int gridLine, int gridColumn)
        {
            float posZ, posX;
            for (int l = 0; l < 3; l++)
            {
                for (int c = 0; c < 3; c++)
                {
                    // The l and c terms give offsets of 34.5, -1 and -36.5 from the cell base,
                    // spreading the pieces 35.5 apart; each starts at height -59.
                    posZ = BoomScreen.OFFSET_Y + gridLine * BoomScreen.OFFSET_MULTIPLIER + 34.5f - l * 35.5f;
                    posX = BoomScreen.OFFSET_X + gridColumn * BoomScreen.OFFSET_MULTIPLIER + 34.5f - c * 35.5f;

                    pieces[c, l].Reset(new Vector3(posX, -59, posZ));
                }
            }
        }

        public void Render()
        {
            foreach (FloorAnimationPiece piece in pieces)
                piece.Render();
        }

        /// <summary>
        /// Returns true while any piece has not reached Finished, so the caller can tell when the
        /// animation is done.
        /// </summary>
        public bool Update(GameTime gameTime)
        {
            bool stillSpreading = false;

            foreach (FloorAnimationPiece piece in pieces)
            {
                piece.Update(gameTime);

                if (!stillSpreading && piece.state != FloorAnimationPiece.State.Finished)
                    stillSpreading = true;
            }

            return stillSpreading;
        }
    }
}
