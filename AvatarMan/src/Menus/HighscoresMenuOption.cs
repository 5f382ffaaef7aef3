using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarBoom.Data;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// A menu option that shows the high score table.
    /// Extends MenuOption.
    /// </summary>
    public class HighscoresMenuOption : MenuOption
    {
        // The distance between the rows, and the x offsets of the name and the points.
        private const float ROW_SPACING = 40;
        private const float NAME_X = 70;
        private const float POINTS_X = 600;
        /// <summary>
        /// Fixed text scale for every row; the rows never change colour with selection.
        /// </summary>
        private const float SCALE = 0.4f;

        /// <summary>
        /// Initializes the HighscoresMenuOption; it is not selectable.
        /// </summary>
        /// <param name="tag">The tag of the option.</param>
        /// <param name="position">The position of the first row.</param>
        public HighscoresMenuOption(string tag, Vector2 position)
            : base(tag, position)
        {
            // Not selectable, and Draw below ignores selectedOption, so the table is always drawn
            // in the same orange.
            this.Selectable = false;
        }

        /// <summary>
        /// Draws a row per entry of the table: rank, name and points.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        /// <param name="selectedOption">The selected option of the menu.</param>
        public override void Draw(SpriteBatch spriteBatch, MenuOption selectedOption)
        {
            SpriteFont font = GameGlobals.Globals.Instance.Fonts["LevelInfo"];
            Color color = new Color(0xff, 0x44, 0x00);
            List<KeyValuePair<string, long>> highscores = GameData.Instance.Highscores;

            // An empty table draws nothing; rows follow the list order.
            for (int i = 0; i < highscores.Count; i++)
            {
                // Row i sits i * ROW_SPACING below Position, so the third entry (i = 2) is 80
                // pixels lower than the first.
                Vector2 position = this.Position + new Vector2(0, i * ROW_SPACING);

                // The rank is 1-based: index 0 is shown as "1.".
                GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, font, (i + 1) + ".",
                    position, color, Color.Black, 0, Vector2.Zero, SCALE, SpriteEffects.None, 1, 3);
                GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, font, highscores[i].Key,
                    position + new Vector2(NAME_X, 0), color, Color.Black, 0, Vector2.Zero, SCALE, SpriteEffects.None, 1, 3);
                // "##,0" groups thousands and keeps at least one digit, so 0 prints "0" and
                // 1234567 prints "1,234,567" (the separator follows the current culture).
                GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, font, highscores[i].Value.ToString("##,0"),
                    position + new Vector2(POINTS_X, 0), color, Color.Black, 0, Vector2.Zero, SCALE, SpriteEffects.None, 1, 3);
            }
        }
    }
}
