/*
 * Builds the opening cut sequence from a single splash image. The sequence ends when that object
 * reports Dead or when a skip button is pressed.
 */
using AvatarBoom.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AvatarBoom.CutSequences
{
    /// <summary>
    /// Represents an intro cut sequence.
    /// Extends "CutSequence".
    /// </summary>
    public class IntroCutSequence : CutSequence
    {
        public IntroCutSequence(GraphicsDeviceManager graphicsDeviceManager, GamepadInputComponent gamepadInputComponent)
            : base(graphicsDeviceManager, gamepadInputComponent)
        {
            // The image is centred by halving the screen resolution vector.
            ImageCutObject start = new ImageCutObject("SplashScreen", new Vector2(GameGlobals.Globals.SCREEN_RESOLUTION_X, GameGlobals.Globals.SCREEN_RESOLUTION_Y) / 2,
                null, 0, 5000);
            start.FadeInSpeed = 255;
            // Add cut objects
            this.cutObjects.Add(start);
        }
    }
}
