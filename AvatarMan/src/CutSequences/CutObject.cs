using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBoom.CutSequences
{
    /// <summary>
    /// Represents an object of a cut sequence: it waits for the previous object to die and for its
    /// start delay, fades in, shows for its duration, fades out and dies.
    /// </summary>
    public abstract class CutObject
    {
        /// <summary>
        /// The states of a CutObject, in their order.
        /// </summary>
        public enum State { Waiting, Delaying, FadingIn, Showing, FadingOut, Dead }

        protected Vector2 position;
        protected Color tintColor;

        private CutObject previousCutObject;
        private float startDelay;
        private float duration;
        private float stateTime;

        private State state;

        /// <summary>
        /// The current state of the CutObject.
        /// </summary>
        public State CurrentState { get => this.state; }

        /// <summary>
        /// The alpha by which the object fades in and out each update.
        /// </summary>
        public int FadeInSpeed { get; set; }

        /// <summary>
        /// Initializes the CutObject, transparent.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="previousCutObject">The object to wait for, or null.</param>
        /// <param name="startDelay">The milliseconds to wait before fading in.</param>
        /// <param name="duration">The milliseconds to show between fading in and out.</param>
        public CutObject(Vector2 position, CutObject previousCutObject, float startDelay, float duration)
        {
            this.position = position;
            this.previousCutObject = previousCutObject;
            this.startDelay = startDelay;
            this.duration = duration;

            this.tintColor = Color.White;
            this.tintColor.A = 0;
            this.FadeInSpeed = 5;

            this.state = State.Waiting;
        }

        /// <summary>
        /// Updates the cut object.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public virtual void Update(GameTime gameTime)
        {
            // stateTime is reset by SetState, so the delay counts from entering Delaying, and the
            // duration from reaching full alpha.
            this.stateTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            switch (this.state)
            {
                case State.Waiting:
                    // A null previous object starts the delay at once. A skipped previous object
                    // counts as Dead too.
                    if (this.previousCutObject == null || this.previousCutObject.CurrentState == State.Dead)
                    {
                        this.SetState(State.Delaying);
                    }
                    break;
                case State.Delaying:
                    if (this.stateTime >= this.startDelay)
                    {
                        this.SetState(State.FadingIn);
                    }
                    break;
                case State.FadingIn:
                    // FadeInSpeed is alpha per update, not per millisecond. At 5, a fade takes 51
                    // updates. Min keeps the byte cast from wrapping: 253 + 5 = 258 would become
                    // 2.
                    this.tintColor.A = (byte)MathHelper.Min(255, this.tintColor.A + this.FadeInSpeed);
                    if (this.tintColor.A == 255)
                    {
                        this.SetState(State.Showing);
                    }
                    break;
                case State.Showing:
                    if (this.stateTime >= this.duration)
                    {
                        this.SetState(State.FadingOut);
                    }
                    break;
                case State.FadingOut:
                    // Max keeps the cast from wrapping below zero: 3 - 5 = -2 would become 254.
                    this.tintColor.A = (byte)MathHelper.Max(0, this.tintColor.A - this.FadeInSpeed);
                    if (this.tintColor.A == 0)
                    {
                        this.SetState(State.Dead);
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws the cut object.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        public abstract void Draw(SpriteBatch spriteBatch);

        /// <summary>
        /// Ends the cut object.
        /// </summary>
        public virtual void Skip()
        {
            // This jumps straight to Dead without fading, and objects waiting on this one then
            // start. Dead has no case in Update, so nothing changes after it.
            this.state = State.Dead;
        }

        private void SetState(State state)
        {
            this.state = state;
            this.stateTime = 0;
        }
    }
}
