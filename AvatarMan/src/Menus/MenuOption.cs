/*
 * Base for a menu entry with a tag, a screen position and a Selectable flag that starts true;
 * subclasses must supply Draw and may override Update, both given the currently selected option.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBoom.Menus
{
    public abstract class MenuOption
    {
        public string Tag { get; set; }
        public Vector2 Position { get; set; }
        public bool Selectable { get; set; }

        public MenuOption(string tag, Vector2 position)
        {
            Tag = tag;
            Position = position;
            Selectable = true;
        }

        public virtual void Update(GameTime gameTime, MenuOption selectedOption) { }
        public abstract void Draw(SpriteBatch spriteBatch, MenuOption selectedOption);
    }
}
