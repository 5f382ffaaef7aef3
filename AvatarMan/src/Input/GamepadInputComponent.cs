using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarBoom.Input
{
    /// <summary>
    /// Reads the four gamepads each update and raises their events.
    /// </summary>
    public class GamepadInputComponent : GameComponent
    {
        private GamePadState[] previousStates;

        /// <summary>
        /// Raised on every update for each connected gamepad.
        /// </summary>
        public event GamepadStateEventHandler OnStateChange;

        /// <summary>
        /// Raised when a gamepad is connected or disconnected.
        /// </summary>
        public event GamepadConnectionEventHandler OnConnectionStateChange;

        /// <summary>
        /// Initializes the GamepadInputComponent, with all gamepads not connected.
        /// </summary>
        /// <param name="game">The game.</param>
        public GamepadInputComponent(Game game)
            : base(game)
        {
            // A default GamePadState is not connected, so a pad already plugged in raises a
            // connection change on the first update.
            this.previousStates = new GamePadState[4];
        }

        /// <summary>
        /// Reads the gamepads and raises the events.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            for (PlayerIndex playerIndex = PlayerIndex.One; playerIndex <= PlayerIndex.Four; playerIndex++)
            {
                GamePadState state = GamePad.GetState(playerIndex);
                // The previous state is read before it is overwritten.
                GamePadState previousState = this.previousStates[(int)playerIndex];
                this.previousStates[(int)playerIndex] = state;

                // In the same update, the connection event comes before the state event.
                if (state.IsConnected != previousState.IsConnected && this.OnConnectionStateChange != null)
                {
                    this.OnConnectionStateChange(state, playerIndex);
                }

                if (state.IsConnected && this.OnStateChange != null)
                {
                    // Raised every update while connected. The third argument tells whether the
                    // state differs from the last update.
                    this.OnStateChange(state, playerIndex, state != previousState);
                }
            }

            base.Update(gameTime);
        }
    }
}
