/*
 * Builds the six-entry main menu and keeps its second slot in step with the trial state and the
 * current player's level. In trial mode that slot is Buy Game. Otherwise it is Continue Game,
 * which can be selected only while CurrentLevel is not 0. Update re-checks the slot on every
 * frame, so a change of trial state while the menu is open relabels the slot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using AvatarBoom.Data;

namespace AvatarBoom.Menus
{
    /// <summary>
    /// The main menu.
    /// </summary>
    public class MainMenu : Menu
    {
        /// <summary>
        /// Initializes the MainMenu.
        /// </summary>
        public MainMenu()
        {
            float x = 400;
            float y = 250;

            this.Options.Add(new TextMenuOption("NewGame", new Vector2(x, y), "New Game"));
            this.Options.Add(new TextMenuOption(Guide.IsTrialMode ? "BuyGame" : "ContinueGame", new Vector2(x, y + 60), Guide.IsTrialMode ? "Buy Game" : "Continue Game"));
            this.Options.Add(new TextMenuOption("Options", new Vector2(x, y + 120), "Options"));
            this.Options.Add(new TextMenuOption("Highscores", new Vector2(x, y + 180), "High Scores"));
            this.Options.Add(new TextMenuOption("Credits", new Vector2(x, y + 240), "Credits"));
            this.Options.Add(new TextMenuOption("ExitGame", new Vector2(x, y + 300), "Exit Game"));
            this.selectedOption = this.Options[0];
        }

        /// <summary>
        /// Shows the menu.
        /// </summary>
        public override void Show()
        {
            base.Show();

            // Continue Game becomes the default only outside trial mode, with a player whose
            // CurrentLevel is not 0. In every other case the previous selection is kept.
            if (!Guide.IsTrialMode && GameData.CurrentPlayer != null && GameData.CurrentPlayer.CurrentLevel != 0)
            {
                this.selectedOption = this.Options[1];
            }
        }


        /// <summary>
        /// Updates the menu.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Set "Continue Game" enabled
            if (!Guide.IsTrialMode && GameData.CurrentPlayer != null)
            {
                this.Options[1].Selectable = GameData.CurrentPlayer.CurrentLevel != 0;
                // If the selected entry has just become unselectable, the cursor falls back to New
                // Game so it never rests on a disabled option.
                if (!this.Options[1].Selectable && this.selectedOption == this.Options[1])
                {
                    this.selectedOption = this.Options[0];
                }
            }

            // Set "Continue Game" <-> "Buy Game"
            if (Guide.IsTrialMode && this.Options[1].Tag == "ContinueGame")
            {
                // The tag and the text are changed in place. The cast relies on slot 1 still being
                // the TextMenuOption added in the constructor.
                this.Options[1].Tag = "BuyGame";
                ((TextMenuOption)this.Options[1]).Text = "Buy Game";
            }
            else if (!Guide.IsTrialMode && this.Options[1].Tag != "ContinueGame")
            {
                this.Options[1].Tag = "ContinueGame";
                ((TextMenuOption)this.Options[1]).Text = "Continue Game";
            }
        }
    }
}
