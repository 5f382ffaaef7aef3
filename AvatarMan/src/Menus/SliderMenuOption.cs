using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// A menu option that shows a label, a slider bar and the slider's value as a percentage.
    /// Extends TextMenuOption.
    /// </summary>
    public class SliderMenuOption : TextMenuOption
    {
        // The distance of the slider bar from the label's position, of its fill from its edge,
        // and of the percentage from the bar.
        private const int SLIDER_OFFSET_X = 250;
        private const int BORDER = 4;
        private const int PERCENTAGE_SPACING = 15;

        /// <summary>
        /// One 1x1 white texture is shared by all sliders and tinted per draw call to paint both
        /// the bar and its fill.
        /// </summary>
        private static Texture2D pixel;

        private Vector2 sliderSize;

        /// <summary>
        /// The value shown by the slider, from 0 to 1.
        /// </summary>
        public float SliderValue { get; set; }

        /// <summary>
        /// Initializes the SliderMenuOption.
        /// </summary>
        /// <param name="tag">The tag of the option.</param>
        /// <param name="position">The position of the label.</param>
        /// <param name="text">The label.</param>
        /// <param name="sliderSize">The width and height of the slider bar.</param>
        /// <param name="sliderValue">The value shown by the slider, from 0 to 1.</param>
        public SliderMenuOption(string tag, Vector2 position, string text, Vector2 sliderSize, float sliderValue)
            : base(tag, position, text)
        {
            this.sliderSize = sliderSize;
            this.SliderValue = sliderValue;
        }

        /// <summary>
        /// Draws the label, right of it the slider bar (centred on the label's height), and right of the bar the percentage.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        /// <param name="selectedOption">The selected option of the menu.</param>
        public override void Draw(SpriteBatch spriteBatch, MenuOption selectedOption)
        {
            // The label is drawn first, then the bar and percentage to its right.
            base.Draw(spriteBatch, selectedOption);

            // Created lazily on the first Draw, because a GraphicsDevice is only at hand here;
            // later draws reuse it.
            if (SliderMenuOption.pixel == null)
            {
                SliderMenuOption.pixel = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                SliderMenuOption.pixel.SetData(new Color[] { Color.White });
            }

            SpriteFont font = GameGlobals.Globals.Instance.Fonts["LevelInfo"];
            // Label height in screen pixels, scaled the same way the base class scales the label
            // text.
            float labelHeight = font.MeasureString(this.Text).Y * TextMenuOption.SCALE;
            Color color = this.GetColor(selectedOption);

            // Centres the bar on the label's height: with a 30-pixel label and a 20-pixel bar, the
            // bar starts 5 pixels below Position.Y.
            Rectangle bar = new Rectangle((int)this.Position.X + SLIDER_OFFSET_X, (int)(this.Position.Y + (labelHeight - this.sliderSize.Y) / 2),
                (int)this.sliderSize.X, (int)this.sliderSize.Y);
            spriteBatch.Draw(SliderMenuOption.pixel, bar, Color.Black);
            // The fill is inset by BORDER on every side and its width scales with SliderValue: a
            // 200-wide bar at 0.5 fills (200 - 8) * 0.5 = 96 pixels. The value is not clamped
            // here.
            spriteBatch.Draw(SliderMenuOption.pixel, new Rectangle(bar.X + BORDER, bar.Y + BORDER,
                (int)((bar.Width - 2 * BORDER) * this.SliderValue), bar.Height - 2 * BORDER), color);

            // The percentage is rounded to a whole number, so 0.456 is shown as "46%".
            GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, font, (int)Math.Round(this.SliderValue * 100) + "%",
                new Vector2(bar.X + bar.Width + PERCENTAGE_SPACING, this.Position.Y), color, Color.Black, 0, Vector2.Zero,
                TextMenuOption.SCALE, SpriteEffects.None, 1, 3);
        }
    }
}
