/*
 * Plays a list of cut objects as one sequence. Update advances each object, drops those that
 * report Dead, and switches the sequence to Skip once the list is empty. Draw renders the
 * remaining objects inside one alpha-blended sprite batch. A gamepad handler registered in the
 * constructor can also end the sequence early: it sets Skip and tells every remaining object to
 * skip. Subclasses fill cutObjects in their own constructors, after this base constructor has
 * created the list.
 */
using System.Collections.Generic;
using AvatarBoom.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarBoom.CutSequences
{
    /// <summary>
    /// Represents a cut sequence.
    /// </summary>
    public class CutSequence
    {
        /// <summary>
        /// The current state of the CutSequence.
        /// </summary>
        public enum State { Normal, Skip }

        protected List<CutObject> cutObjects;

        private SpriteBatch spriteBatch;

        private State state;
        public State CurrentState { get => this.state; set => this.state = value; }

        public CutSequence(GraphicsDeviceManager graphicsDeviceManager, GamepadInputComponent gamepadInputComponent)
        {
            this.spriteBatch = new SpriteBatch(graphicsDeviceManager.GraphicsDevice);
            gamepadInputComponent.OnStateChange += new GamepadStateEventHandler(this.OnGamepadStateChange);

            this.cutObjects = new List<CutObject>();

            this.CurrentState = State.Normal;
        }

        /// <summary>
        /// Draws the cut sequence.
        /// </summary>
        public void Draw()
        {
            this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            foreach (CutObject cutObject in this.cutObjects)
            {
                cutObject.Draw(this.spriteBatch);
            }
            this.spriteBatch.End();
        }

        /// <summary>
        /// Updates the cut sequence.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public virtual void Update(GameTime gameTime)
        {
            for (int i = 0; i < this.cutObjects.Count; i++)
            {
                this.cutObjects[i].Update(gameTime);
                if (this.cutObjects[i].CurrentState == CutObject.State.Dead)
                {
                    this.cutObjects.RemoveAt(i);
                    // Stepping the index back after RemoveAt stops the element that shifted into
                    // slot i from being skipped this frame.
                    i--;
                }
            }

            // An empty list ends the sequence on the first Update, including a list that a
            // subclass never filled.
            if (this.cutObjects.Count == 0)
            {
                this.CurrentState = State.Skip;
            }
        }

        public void OnGamepadStateChange(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged)
        {
            // Skip if user pressed start, back, or A
            if (gamePadState.IsButtonDown(Buttons.Start) || gamePadState.IsButtonDown(Buttons.Back) || gamePadState.IsButtonDown(Buttons.A))
            {
                // The stateChanged flag is not checked, so any state event that arrives while
                // Start, Back or A is held triggers the skip. Skipped objects stay in the list
                // until Update sees them report Dead.
                this.state = State.Skip;
                foreach (CutObject cutObject in this.cutObjects)
                {
                    cutObject.Skip();
                }
            }
        }
    }
}
