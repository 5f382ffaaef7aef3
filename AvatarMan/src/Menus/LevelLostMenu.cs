using Microsoft.Xna.Framework;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The level lost menu.
    /// Extends Menu.
    /// </summary>
    public class LevelLostMenu : Menu
    {
        /// <summary>
        /// Initializes the LevelLostMenu.
        /// </summary>
        public LevelLostMenu()
        {
            float x = 300;
            float y = 300;

            this.Options.Add(new TextMenuOption("RestartLevel", new Vector2(x, y), "Restart Level"));
            // Options are stacked 60 pixels apart below the first.
            this.Options.Add(new TextMenuOption("ReturnMainMenu", new Vector2(x, y + 60), "Return to Main Menu"));
            this.selectedOption = this.Options[0];
        }

        /// <summary>
        /// Shows the menu.
        /// </summary>
        public override void Show()
        {
            base.Show();

            // Set after base.Show so every showing starts on Restart Level, whatever was chosen
            // last time.
            this.selectedOption = this.Options[0];
        }
    }
}
