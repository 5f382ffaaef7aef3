/*
 * A single floor piece that rises to a random height, then speeds up, spins and fades. Reset draws
 * a fresh set of random speed, peak and spin values for each run.
 */
using System;
using Microsoft.Xna.Framework;

namespace AvatarBoom.Screens
{
    public class FloorAnimationPiece
    {
        #region Enum: State
        public enum State { Rising, Spreading, Finished };
        #endregion

        #region Fields
        public Vector3 position;
        public State state;

        private BoomScreen screen;

        private float alpha;

        private float risingMaxY;
        private float speedY;

        private float rotationX, rotationY, rotationZ;
        private float angularVelocityX, angularVelocityY, angularVelocityZ;
        #endregion

        #region Constructor
        public FloorAnimationPiece(BoomScreen screen, Vector3 initialPosition)
        {
            this.screen = screen;

            Reset(initialPosition);
        }
        #endregion

        #region Methods
        public void Reset(Vector3 initialPosition)
        {
            state = State.Rising;
            alpha = 1;

            position = initialPosition;
            // Next(20) gives 0 to 19, so the upward speed is 1.5 to 3.4 per update.
            speedY = (15 + GameGlobals.Globals.Instance.Random.Next(20)) / 10f;

            // Peak height is -30 to 19.
            risingMaxY = -30 + GameGlobals.Globals.Instance.Random.Next(50);

            rotationX = rotationY = rotationZ = 0;
            // Next(3) gives 0, 1 or 2, so each spin rate is -0.01, 0 or 0.01 per update.
            angularVelocityX = -0.01f + GameGlobals.Globals.Instance.Random.Next(3) / 100f;
            angularVelocityY = -0.01f + GameGlobals.Globals.Instance.Random.Next(3) / 100f;
            angularVelocityZ = -0.01f + GameGlobals.Globals.Instance.Random.Next(3) / 100f;
        }

        public void Update(GameTime gameTime)
        {
            // Height grows on every update, in every state, including Finished.
            position.Y += speedY;

            switch (state)
            {
                case State.Rising:
                    // On passing its peak the piece adds 3 to its speed and starts spinning and
                    // fading.
                    if (position.Y >= risingMaxY)
                    {
                        speedY += 3;
                        state = State.Spreading;
                    }
                    break;
                case State.Spreading:
                    rotationX += angularVelocityX;
                    rotationY += angularVelocityY;
                    rotationZ += angularVelocityZ;

                    // At 0.01 per update, alpha reaches 0 after about 100 updates unless the piece
                    // climbs to 800 first.
                    alpha -= 0.01f;

                    if (position.Y >= 800 || alpha <= 0)
                        state = State.Finished;
                    break;
            }
        }

        public void Render()
        {
            screen.RenderModelSimple(screen.floorSquare,
                GameGlobals.Globals.Instance.Textures["FloorSquare" + screen.colorKey].texture,
                position, 0.4f, rotationX, rotationY, rotationZ, alpha);
        }
        #endregion
    }
}
