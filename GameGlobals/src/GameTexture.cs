using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GameGlobals
{
    //helper class to store a texture's origin together with the texture
    public struct GameTexture
    {
        public Texture2D texture;
        public Vector2 origin;

        public GameTexture(Texture2D texture)
        {
            this.texture = texture;
            // Origin is the texture's centre; a 65x32 texture gives (32.5, 16), since Vector2
            // divides as floats.
            this.origin = new Vector2(texture.Width, texture.Height) / 2;
        }
    }
}
