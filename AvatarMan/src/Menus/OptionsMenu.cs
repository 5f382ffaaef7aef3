/*
 * Lays out the options screen: two volume sliders, a vibration label and a back entry.
 * SetOptionValues copies the current player's settings into these entries. It reads
 * GameData.CurrentPlayer without a null check, so a player must be set before it is called.
 */
using Microsoft.Xna.Framework;
using AvatarBoom.Data;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The options menu.
    /// </summary>
    public class OptionsMenu : Menu
    {
        /// <summary>
        /// Initializes the OptionsMenu.
        /// </summary>
        public OptionsMenu()
        {
            float x = 270;
            float y = 260;

            this.Options.Add(new SliderMenuOption("FxVolume", new Vector2(x, y), "Fx Volume", new Vector2(590, 62), 0));
            this.Options.Add(new SliderMenuOption("MusicVolume", new Vector2(x, y + 60), "Music Volume", new Vector2(590, 62), 0));
            // The text starts empty and is filled in by SetOptionValues from the player's
            // vibration flag.
            this.Options.Add(new TextMenuOption("GamepadVibration", new Vector2(x, y + 120), ""));
            this.Options.Add(new TextMenuOption("BackToMainMenu", new Vector2(x, y + 180), "Return to Main Menu"));
            this.selectedOption = this.Options[0];
        }

        /// <summary>
        /// Sets the values from the menu options to the current player.
        /// </summary>
        public void SetOptionValues()
        {
            ((SliderMenuOption)this.Options[0]).SliderValue = GameData.CurrentPlayer.FxVolume;
            ((SliderMenuOption)this.Options[1]).SliderValue = GameData.CurrentPlayer.MusicVolume;
            if (GameData.CurrentPlayer.GamepadVibration)
                ((TextMenuOption)this.Options[2]).Text = "Gamepad Vibration On";
            else
                ((TextMenuOption)this.Options[2]).Text = "Gamepad Vibration Off";

            // Once the sliders and the label are set, the method ends by calling the player's
            // SetMasterVolumes.
            GameData.CurrentPlayer.SetMasterVolumes();
        }
    }
}
