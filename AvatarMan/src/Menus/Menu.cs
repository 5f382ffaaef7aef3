using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// Represents a menu.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Milliseconds after Show during which freeze-checked navigation is ignored.
        /// </summary>
        public const float FREEZE_DURATION = 500;

        protected MenuOption selectedOption;
        public MenuOption SelectedOption { get { return this.selectedOption; } }

        /// <summary>
        /// Holds the default DateTime until Show is called, so a menu that was never shown has no
        /// freeze window.
        /// </summary>
        private DateTime showDateTime;

        private List<MenuOption> options;
        public List<MenuOption> Options { get => this.options; set => this.options = value; }

        /// <summary>
        /// Initializes the Menu.
        /// </summary>
        public Menu()
        {
            this.Options = new List<MenuOption>();
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use.</param>
        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (MenuOption option in this.Options)
            {
                option.Draw(spriteBatch, this.selectedOption);
            }
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public virtual void Update(GameTime gameTime)
        {
            foreach (MenuOption option in this.Options)
            {
                option.Update(gameTime, this.selectedOption);
            }
        }

        /// <summary>
        /// Selects the next option.
        /// </summary>
        /// <param name="freeze">True, if freeze time should be waited before allow selection.</param>
        public void SelectNextOption(bool freeze)
        {
            // Prevent from selection while the menu is freezed
            if (freeze && (DateTime.Now - this.showDateTime).TotalMilliseconds < Menu.FREEZE_DURATION) return;

            // IndexOf gives -1 when the current option is not in the list, and the next line turns
            // that into index 0.
            int index = this.Options.IndexOf(this.selectedOption);
            index = index < this.Options.Count - 1 ? index + 1 : 0;
            this.selectedOption = this.Options[index];
            if (!this.selectedOption.Selectable)
            {
                // Recursion skips unselectable options. Options must be non-empty and contain at
                // least one selectable entry, or this never ends.
                this.SelectNextOption(freeze);
            }
            else GameGlobals.Globals.Instance.PlayFX("MenuChange", 0.3f); // sound
        }

        /// <summary>
        /// Selects the previous option.
        /// </summary>
        public void SelectPreviousOption()
        {
            // Prevent from selection while the menu is freezed
            if ((DateTime.Now - this.showDateTime).TotalMilliseconds < Menu.FREEZE_DURATION) return;

            int index = this.Options.IndexOf(this.selectedOption);
            // A -1 index from IndexOf wraps to the last option.
            index = index > 0 ? index - 1 : this.Options.Count - 1;
            this.selectedOption = this.Options[index];
            if (!this.selectedOption.Selectable)
            {
                this.SelectPreviousOption();
            }
            else GameGlobals.Globals.Instance.PlayFX("MenuChange", 0.3f); // sound
        }

        /// <summary>
        /// Shows the menu.
        /// </summary>
        public virtual void Show()
        {
            this.showDateTime = DateTime.Now;
        }
    }
}
