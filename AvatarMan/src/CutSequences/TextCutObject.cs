/*
 * A cut-sequence element that draws several lines of text at one position, each line lower than
 * the one before. Each line has an optional drop shadow. The base class's fading is reused for the
 * shadow by copying the tint's alpha onto the shade color on every update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace AvatarBoom.CutSequences
{
    public class TextCutObject : CutObject
    {
        #region Fields
        private string[] textLines;
        private string fontName;

        private Color shadeColor;
        #endregion

        #region Properties
        public float VerticalTextSpacing { get; set; }
        public Color ShadeColor
        {
            get { return shadeColor; }
            set { shadeColor = value; }
        }
        public bool DrawShade { get; set; }
        #endregion

        #region Constructor
        public TextCutObject(string[] textLines, string fontName, Vector2 position,
            CutObject previousCutObject, float startDelay, float duration)
            : base(position, previousCutObject, startDelay, duration)
        {
            this.textLines = textLines;
            this.fontName = fontName;

            VerticalTextSpacing = 100;
            DrawShade = true;
        }

        #endregion
        #region Methods
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Line i is drawn at position.Y + VerticalTextSpacing * i, so with the default spacing
            // the third line sits 200 below the first.
            for (int i = 0; i < textLines.Length; i++)
            {
                if (DrawShade)
                    GameGlobals.Globals.Instance.DrawShadedString(spriteBatch, GameGlobals.Globals.Instance.Fonts[fontName],
                        textLines[i],
                        new Vector2(position.X, position.Y + VerticalTextSpacing * i),
                        this.tintColor, ShadeColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1, 2);
                else
                    spriteBatch.DrawString(GameGlobals.Globals.Instance.Fonts[fontName], textLines[i],
                        new Vector2(position.X, position.Y + VerticalTextSpacing * i),
                        this.tintColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The shadow takes the text's current alpha, so it fades in and out with the text
            // instead of staying opaque.
            shadeColor.A = tintColor.A;
        }
        #endregion
    }
}
