/*
 * Base screen holding the game and a SpriteBatch made on its graphics device; Update and Draw do
 * nothing here, so concrete screens override them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameGlobals;

namespace AvatarBoom.Screens
{
    public class Screen
    {
        #region Members

        public AvatarGame game;
        protected SpriteBatch spriteBatch;
        #endregion
        
        #region Constructors
        public Screen(AvatarGame game)
        {
            this.game = game;
            this.spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }
        #endregion

        #region Game Operations
        public virtual void Draw()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
        #endregion

        /// <summary>
        /// Disposes the SpriteBatch and nulls both references, so the screen isn't drawable
        /// afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            this.game = null;
            this.spriteBatch.Dispose();
            this.spriteBatch = null;
        }
    }
}
