using Microsoft.Xna.Framework;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The highscores menu.
    /// Extends Menu.
    /// </summary>
    public class HighscoresMenu : Menu
    {
        /// <summary>
        /// Initializes the HighscoresMenu.
        /// </summary>
        public HighscoresMenu()
        {
            this.Options.Add(new HighscoresMenuOption("Highscores", new Vector2(225, 160)));
            this.Options.Add(new TextMenuOption("BackToMainMenu", new Vector2(300, 560), "Return to Main Menu"));
            // Index 1 is the return option, so the highscores entry never starts selected.
            this.selectedOption = this.Options[1];
        }
    }
}
