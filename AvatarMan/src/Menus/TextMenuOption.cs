using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// A menu option that shows a text.
    /// Extends MenuOption.
    /// </summary>
    public class TextMenuOption : MenuOption
    {
        /// <summary>
        /// The scale of the text.
        /// </summary>
        protected const float SCALE = 0.6f;

        /// <summary>
        /// The text of the option.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Initializes the TextMenuOption.
        /// </summary>
        /// <param name="tag">The tag of the option.</param>
        /// <param name="position">The position of the text.</param>
        /// <param name="text">The text of the option.</param>
        public TextMenuOption(string tag, Vector2 position, string text)
            : base(tag, position)
        {
            // Text has a public setter and Draw reads it every frame, so a change shows on the
            // next draw.
            this.Text = text;
        }

        /// <summary>
        /// Draws the text.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        /// <param name="selectedOption">The selected option of the menu.</param>
        public override void Draw(SpriteBatch spriteBatch, MenuOption selectedOption)
        {
            // Drawn with the shared "LevelInfo" font at SCALE with a black shade; the colour
            // depends on selection state.
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts["LevelInfo"], this.Text,
                this.Position, this.GetColor(selectedOption), Color.Black, 0, Vector2.Zero, TextMenuOption.SCALE, SpriteEffects.None, 1, 3);
        }

        /// <summary>
        /// Gets the colour of the option: white when selected, grey when not selectable, orange otherwise.
        /// </summary>
        /// <param name="selectedOption">The selected option of the menu.</param>
        /// <returns>The colour.</returns>
        protected Color GetColor(MenuOption selectedOption)
        {
            // The selectable check comes first, so an option that is not selectable stays grey
            // even when it is the selected one.
            return !this.Selectable ? Color.Gray : this == selectedOption ? Color.White : new Color(0xff, 0x44, 0x00);
        }
    }
}
