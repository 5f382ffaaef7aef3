/*
 * Builds the pause menu. In trial mode a Buy Game entry sits on top, and Update removes that entry
 * once trial mode ends. Entries are spaced 60 pixels apart from y = 390, so when Buy Game is
 * present every entry below it starts 60 pixels lower.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The pause menu.
    /// Extends Menu.
    /// </summary>
    public class PauseMenu : Menu
    {
        /// <summary>
        /// Initializes the PauseMenu.
        /// </summary>
        public PauseMenu()
        {
            float x = 300;
            float y = 390;

            if (Guide.IsTrialMode)
            {
                this.Options.Add(new TextMenuOption("BuyGame", new Vector2(x, y), "Buy Game"));
                y += 60;
            }

            this.Options.Add(new TextMenuOption("ReturnFromPause", new Vector2(x, y), "Continue"));
            y += 60;
            this.Options.Add(new TextMenuOption("RestartLevel", new Vector2(x, y), "Restart Level"));
            y += 60;
            this.Options.Add(new TextMenuOption("ReturnMainMenu", new Vector2(x, y), "Return to Main Menu"));

            this.selectedOption = this.Options[0];
        }

        /// <summary>
        /// Shows the menu.
        /// </summary>
        public override void Show()
        {
            base.Show();

            // With Buy Game at index 0, index 1 is Continue; without it, Continue is at index 0.
            if (Guide.IsTrialMode)
            {
                this.selectedOption = this.Options[1];
            }
            else
            {
                this.selectedOption = this.Options[0];
            }
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Remove entry
            bool updatePositions = false;
            // A count of 4 means Buy Game is still present. Outside trial mode it is dropped, and
            // the other entries move up 60 pixels into its place.
            if (!Guide.IsTrialMode && this.Options.Count == 4)
            {
                this.Options.RemoveAt(0);
                updatePositions = true;
            }

            // Update positions if necessary
            if (updatePositions)
            {
                foreach (MenuOption option in this.Options)
                {
                    option.Position = new Vector2(option.Position.X, option.Position.Y - 60);
                }
                // If the removed entry was selected, IndexOf returns -1 and SelectNextOption lands
                // on index 0, which is Continue. Otherwise the cursor advances one step past the
                // entry that was selected. Passing false skips the freeze delay.
                this.SelectNextOption(false);
            }
        }
    }
}
