/*
 * Shows the credits as a menu option with a back entry below it. The back entry starts selected.
 */
using Microsoft.Xna.Framework;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The credits menu.
    /// </summary>
    public class CreditsMenu : Menu
    {
        /// <summary>
        /// Initializes the CreditsMenu.
        /// </summary>
        public CreditsMenu()
        {
            this.Options.Add(new CreditsMenuOption("Credits", new Vector2(300, 460)));
            this.Options.Add(new TextMenuOption("BackToMainMenu", new Vector2(300, 560), "Return to Main Menu"));
            this.selectedOption = this.Options[1];
        }
    }
}
