using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The trial end menu.
    /// Extends Menu.
    /// </summary>
    public class TrialEndMenu : Menu
    {
        /// <summary>
        /// Initializes the TrialEndMenu.
        /// </summary>
        public TrialEndMenu()
        {
            float x = 300;
            float y = 495;

            if (Guide.IsTrialMode)
            {
                this.Options.Add(new TextMenuOption("BuyGame", new Vector2(x, y), "Buy Game"));
                y += 60;
            }

            this.Options.Add(new TextMenuOption("ReturnMainMenu", new Vector2(x, y), "Return to Main Menu"));

            this.selectedOption = this.Options[0];
        }

        /// <summary>
        /// Shows the menu.
        /// </summary>
        public override void Show()
        {
            base.Show();

            this.selectedOption = this.Options[0];
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Remove "Buy Game" entry
            bool updatePositions = false;
            // A count of 2 means Buy Game is still first after the trial ended. It is removed once
            // and Return to Main Menu moves up 60 into its place.
            if (!Guide.IsTrialMode && this.Options.Count == 2)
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
                // With a single option left, either a -1 index or wrapping from index 0 ends on
                // Return to Main Menu.
                this.SelectNextOption(false);
            }
        }
    }
}
