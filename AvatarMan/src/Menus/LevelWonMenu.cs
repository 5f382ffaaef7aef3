/*
 * Lists the four choices offered after a level is won. They are stacked 50 pixels apart, starting
 * at y = 420, and Next Level is the default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The level won menu.
    /// Extends Menu.
    /// </summary>
    public class LevelWonMenu : Menu
    {
        /// <summary>
        /// Initializes the LevelWonMenu.
        /// </summary>
        public LevelWonMenu()
        {
            float x = 300;
            float y = 420;

            this.Options.Add(new TextMenuOption("TellFriend", new Vector2(x, y), "Tell a Friend"));
            this.Options.Add(new TextMenuOption("NextLevel", new Vector2(x, y + 50), "Next Level"));
            this.Options.Add(new TextMenuOption("RestartLevel", new Vector2(x, y + 100), "Restart Level"));
            this.Options.Add(new TextMenuOption("ReturnMainMenu", new Vector2(x, y + 150), "Return to Main Menu"));
            this.selectedOption = this.Options[1];
        }

        /// <summary>
        /// Shows the menu.
        /// </summary>
        public override void Show()
        {
            base.Show();

            // Reselecting index 1 on every Show puts the cursor back on Next Level, undoing
            // wherever the player left it the last time the menu was open.
            this.selectedOption = this.Options[1];
        }
    }
}
