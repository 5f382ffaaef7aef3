/*
 * Scrolls credit lines read from Content/Credits/Credits.txt up the screen. Reset builds the list
 * and must run before Update or Draw, since the list is null until then. Each Update moves every
 * line up by 0.5, fades it in once its Y is under 550, fades it out once Y is under 150 and
 * removes it when fully transparent. Lines starting with "$B$" are drawn in the big font with the
 * prefix removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace AvatarBoom.Menus
{
    public class CreditsMenuOption : MenuOption
    {
        #region Private Inner Class

        /// <summary>
        /// Alpha starts at 0 in both colors, so a line stays invisible until Update fades it in.
        /// </summary>
        private class Credit
        {
            public string Text { get; set; }
            public Vector2 Position { get; set; }
            public Color TintColor { get; set; }
            public Color BackTintColor { get; set; }

            public Credit(string text, Vector2 position)
            {
                Text = text;
                Position = position;
                TintColor = new Color(255, 86, 0, 0);
                BackTintColor = new Color(0, 0, 0, 0);
            }
        }

        #endregion

        #region Members

        List<Credit> credits;
        int index;

        #endregion

        #region Constructors

        public CreditsMenuOption(string tag, Vector2 position) : base(tag, position)
        {
            Selectable = false;
        }

        #endregion

        #region Game Operations
        
        public void Reset(bool isEndSequence)
        {
            credits = new List<Credit>();
            StreamReader sr = new StreamReader(@"Content/Credits/Credits.txt");

            index = 0;

            string line;
            while ((line = sr.ReadLine()) != null)
            {
                // Lines sit 30 apart from Y 500 down, so later lines start outside the fade-in
                // band and wait until they scroll above Y 550.
                credits.Add(new Credit(line, new Vector2(130, 500 + index * 30)));
                index++;
            }

            sr.Close();
            
            // Both inserts go to index 0, so the final order is the congratulations line at 420,
            // the blank line at 450, then the file's lines.
            if (isEndSequence)
            {
                Credit cred = new Credit("", new Vector2(130, 450));
                credits.Insert(0, cred);

                cred = new Credit("$B$CONGRATULATIONS!", new Vector2(130, 420));
                credits.Insert(0, cred);
            }
        }

        /// <summary>
        /// Each line is drawn twice at the same position: first the shaded call with both colors,
        /// then the plain text in its tint on top.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, MenuOption selectedOption)
        {
            foreach (Credit cred in credits)
            {
                GameGlobals.Globals.Instance.DrawShadedString(spriteBatch,
                    cred.Text.StartsWith("$B$") ? GameGlobals.Globals.Instance.Fonts["CreditsBig"]
                        : GameGlobals.Globals.Instance.Fonts["Credits"], 
                    cred.Text.StartsWith("$B$") ? cred.Text.Substring(3) : cred.Text, 
                    cred.Position, cred.TintColor, cred.BackTintColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 1, 3);

                spriteBatch.DrawString(
                    cred.Text.StartsWith("$B$") ? GameGlobals.Globals.Instance.Fonts["CreditsBig"]
                        : GameGlobals.Globals.Instance.Fonts["Credits"], 
                    cred.Text.StartsWith("$B$") ? cred.Text.Substring(3) : cred.Text, cred.Position, 
                    cred.TintColor, 0, Vector2.Zero, 1f, SpriteEffects.None, 1);
            }
        }

        /// <summary>
        /// Color is a struct, so the argument is a copy; the back color is returned with the text's
        /// alpha, keeping the shadow faded in step.
        /// </summary>
        private Color CopyColorAlpha(Color inputColor, Color outputColor)
        {
            outputColor.A = inputColor.A;
            return outputColor;
        }

        public override void Update(GameTime gameTime, MenuOption selectedOption)
        {
            // Removing at i and stepping i back keeps the following line from being skipped.
            for (int i = 0; i < credits.Count; i++)
            {
                credits[i].Position = new Vector2(credits[i].Position.X, credits[i].Position.Y - 0.5f);
                if (credits[i].Position.Y < 150)
                {
                    if (credits[i].TintColor.A == 0)
                    {
                        credits.RemoveAt(i);
                        i--;
                        continue;
                    }
                    else
                    {
                        Color newColor = credits[i].TintColor;
                        // From 255, fading out takes 128 updates (the last step clamps -1 to 0)
                        // while the line rises another 64; it is removed on the next update.
                        newColor.A = (byte)MathHelper.Max(0, newColor.A - 2);
                        credits[i].TintColor = newColor;
                        credits[i].BackTintColor = CopyColorAlpha(credits[i].TintColor, credits[i].BackTintColor);
                    }
                }
                else if (credits[i].Position.Y < 550 && credits[i].TintColor.A < 255)
                {
                    Color newColor = credits[i].TintColor;
                    // Fading in likewise takes 128 updates from 0, clamped at 255.
                    newColor.A = (byte)MathHelper.Min(255, newColor.A + 2);
                    credits[i].TintColor = newColor;
                    credits[i].BackTintColor = CopyColorAlpha(credits[i].TintColor, credits[i].BackTintColor);
                }
            }
        }
        #endregion
    }
}
