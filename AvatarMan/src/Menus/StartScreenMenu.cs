using Microsoft.Xna.Framework;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The start screen menu.
    /// </summary>
    public class StartScreenMenu : Menu
    {
        /// <summary>
        /// Initializes the StartScreenMenu.
        /// </summary>
        public StartScreenMenu()
        {
            float x = 410;
            float y = 500;

            this.Options.Add(new TextMenuOption("PressStart", new Vector2(x, y), "Press \"Start\""));
            // The single option is preselected so MenuClick always finds a SelectedOption tagged
            // "PressStart".
            this.selectedOption = this.Options[0];
        }
    }
}
