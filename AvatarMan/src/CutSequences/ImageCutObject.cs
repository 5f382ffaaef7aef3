using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameGlobals;

namespace AvatarBoom.CutSequences
{
    /// <summary>
    /// Represents an image of a cut sequence, centred on its position.
    /// Extends "CutObject".
    /// </summary>
    public class ImageCutObject : CutObject
    {
        private GameTexture texture;

        /// <summary>
        /// Initializes the ImageCutObject.
        /// </summary>
        /// <param name="textureName">The name of the texture in Globals' textures.</param>
        /// <param name="position">The position of the image's centre.</param>
        /// <param name="previousCutObject">The object to wait for, or null.</param>
        /// <param name="startDelay">The milliseconds to wait before fading in.</param>
        /// <param name="duration">The milliseconds to show between fading in and out.</param>
        public ImageCutObject(string textureName, Vector2 position, CutObject previousCutObject, float startDelay, float duration)
            : base(position, previousCutObject, startDelay, duration)
        {
            // The texture is looked up once here, so it must be loaded in Globals before the
            // object is built.
            this.texture = GameGlobals.Globals.Instance.Textures[textureName];
        }

        /// <summary>
        /// Draws the image.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Drawn about the texture's own origin at scale 1. The tint's alpha carries the fade.
            spriteBatch.Draw(this.texture.texture, this.position, null, this.tintColor, 0, this.texture.origin, 1, SpriteEffects.None, 0);
        }
    }
}
