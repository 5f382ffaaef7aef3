using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBoom.Utils
{
    /// <summary>
    /// The title safe area of the screen.
    /// </summary>
    public class SafeArea
    {
        #region Members

        /// <summary>
        /// The title safe area of the graphics device's viewport.
        /// </summary>
        public Rectangle titleSafeArea;

        #endregion

        #region Game Operations

        /// <summary>
        /// Takes the title safe area from the graphics device.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        public void LoadGraphicsContent(GraphicsDevice graphicsDevice)
        {
            // Rectangle is a value type, so this is a snapshot. Call again after the viewport
            // changes.
            this.titleSafeArea = graphicsDevice.Viewport.TitleSafeArea;
        }

        #endregion
    }
}
