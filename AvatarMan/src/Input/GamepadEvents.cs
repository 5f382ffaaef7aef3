using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace AvatarBoom.Input
{
    /// <summary>
    /// Handles a connection state change event.
    /// </summary>
    /// <param name="gamePadState">The state of the gamepad.</param>
    /// <param name="playerIndex">The corresponding player index.</param>
    public delegate void GamepadConnectionEventHandler(GamePadState gamePadState, PlayerIndex playerIndex);

    /// <summary>
    /// Handles a state change event.
    /// </summary>
    /// <param name="gamePadState">The state of the gamepad.</param>
    /// <param name="playerIndex">The corresponding player index.</param>
    /// <param name="stateChanged">True, if the state has been changed since the last update.</param>
    public delegate void GamepadStateEventHandler(GamePadState gamePadState, PlayerIndex playerIndex, bool stateChanged);
}
