/*
 * Drives the game's menus through a BoomScreen opened on the main menu, feeding it pad states as
 * the game loop would. Each test gets a new screen, and Dispose releases it afterwards. The tests
 * check how selection wraps and skips options that can't be selected, and that B returns to the
 * main menu. They also check the Options volumes against their bounds and the vibration toggle,
 * the order of the high-score table, and the credits and end sequence text. Tests that change the
 * shared player or GameData restore them in finally blocks.
 */
using System;
using AvatarBoom.Data;
using AvatarBoom.Menus;
using AvatarBoom.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace AvatarMan.Tests
{
    /// <summary>
    /// The menus from the main menu on: navigation, Options, High Scores and Credits.
    /// </summary>
    [Collection("Game")]
    public class MenuTests : IDisposable
    {
        private readonly GameFixture fixture;
        /// <summary>
        /// xUnit builds a new test class instance for every test, so each test has a fresh screen
        /// opened on the main menu.
        /// </summary>
        private readonly BoomScreen screen;

        public MenuTests(GameFixture fixture)
        {
            this.fixture = fixture;
            this.screen = new BoomScreen(fixture.Game, BoomScreen.State.ShowingMainMenu);
        }

        public void Dispose()
        {
            this.screen.Dispose();
        }

        [Fact]
        public void SelectionWrapsSkipsWhatIsNotSelectableAndWaitsOutTheFreeze()
        {
            Menu credits = this.fixture.Game.menus["Credits"];
            // Credits is shown directly from the game's menus, so its selection can be checked on
            // its own.
            credits.Show();
            credits.SelectNextOption(true);
            Assert.Equal("BackToMainMenu", credits.SelectedOption.Tag);

            // past the end it wraps to the scrolling credits, which can't be selected, and on to Return
            credits.SelectNextOption(false);
            Assert.Equal("BackToMainMenu", credits.SelectedOption.Tag);

            Menu main = this.fixture.Game.menus["Main"];
            this.screen.CurrentState = BoomScreen.State.ShowingMainMenu;
            main.SelectPreviousOption();
            Assert.Equal("NewGame", main.SelectedOption.Tag);
            // Waits out the menu's freeze so that the pad input below is acted on.
            System.Threading.Thread.Sleep((int)Menu.FREEZE_DURATION);
            // A released state comes first, so DPadUp arrives as a new press.
            this.screen.OnGamepadStateChange(GameFixture.Released, PlayerIndex.One, true);
            this.screen.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.DPadUp), PlayerIndex.One, true);
            // Moving up from NewGame wraps round to ExitGame.
            Assert.Equal("ExitGame", main.SelectedOption.Tag);
            // A thumbstick held down (negative Y) moves down again, from ExitGame back to NewGame.
            this.screen.OnGamepadStateChange(new GamePadState(new Vector2(0, -1), Vector2.Zero, 0, 0), PlayerIndex.One, true);
            Assert.Equal("NewGame", main.SelectedOption.Tag);
        }

        [Fact]
        public void BGoesBackToTheMainMenuFromOptionsHighScoresAndCreditsWhereTheMainThemePlays()
        {
            // The main theme must already be playing while the main menu is shown.
            Assert.Equal("Sound\\Song\\MainTheme", MediaPlayer.Queue.ActiveSong.Name);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            foreach (BoomScreen.State state in new[] { BoomScreen.State.ShowingOptionsMenu, BoomScreen.State.ShowingHighscores, BoomScreen.State.ShowingCredits })
            {
                this.screen.CurrentState = state;
                System.Threading.Thread.Sleep(100);
                // A released state comes first, so B arrives as a new press in each menu.
                this.screen.OnGamepadStateChange(GameFixture.Released, PlayerIndex.One, true);
                this.screen.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.B), PlayerIndex.One, true);
                Assert.Equal(BoomScreen.State.ShowingMainMenu, this.screen.CurrentState);
            }
        }

        [Fact]
        public void OptionsChangeTheVolumesWithinTheirBoundsAndTheVibration()
        {
            Player player = GameData.CurrentPlayer;
            try
            {
                this.screen.CurrentState = BoomScreen.State.ShowingOptionsMenu;
                Menu options = this.screen.ActiveMenu;
                // Options opens on Fx Volume, with every setting at its default.
                Assert.Equal("FxVolume", options.SelectedOption.Tag);
                Assert.Contains("Fx Volume | 100% | Music Volume | 100% | Gamepad Vibration On | Return to Main Menu", this.fixture.Frame(this.screen));

                // At 100%, Right leaves the effects volume at its upper bound of 1.
                this.screen.MenuRight(GameFixture.Released, PlayerIndex.One);
                Assert.Equal(1f, player.FxVolume);
                for (int i = 0; i < 3; i++)
                    this.screen.MenuLeft(GameFixture.Released, PlayerIndex.One);
                // Three steps left take 1 to 0.7, and SoundEffect.MasterVolume follows the
                // player's setting. The comparison is to 3 decimal places because of float
                // rounding.
                Assert.Equal(0.7f, player.FxVolume, 3);
                Assert.Equal(0.7f, SoundEffect.MasterVolume, 3);
                // Ten more steps left would pass zero, but the volume stops at its lower bound of
                // 0.
                for (int i = 0; i < 10; i++)
                    this.screen.MenuLeft(GameFixture.Released, PlayerIndex.One);
                Assert.Equal(0f, player.FxVolume);
                this.screen.MenuRight(GameFixture.Released, PlayerIndex.One);
                // One step right from 0 gives 0.1, which the menu shows as 10%.
                Assert.Equal(0.1f, SoundEffect.MasterVolume, 3);
                Assert.Contains("Fx Volume | 10% |", this.fixture.Frame(this.screen));

                // The next option is Music Volume: one step left takes MediaPlayer.Volume from 1
                // to 0.9.
                options.SelectNextOption(false);
                this.screen.MenuLeft(GameFixture.Released, PlayerIndex.One);
                Assert.Equal(0.9f, MediaPlayer.Volume, 3);

                options.SelectNextOption(false);
                // Clicking the vibration option turns it off, and the menu text changes to match.
                this.screen.MenuClick(GameFixture.Released, PlayerIndex.One);
                Assert.False(player.GamepadVibration);
                Assert.Contains("Gamepad Vibration Off", this.fixture.Frame(this.screen));

                options.SelectNextOption(false);
                this.screen.MenuClick(GameFixture.Released, PlayerIndex.One);
                Assert.Equal(BoomScreen.State.ShowingMainMenu, this.screen.CurrentState);
            }
            finally
            {
                // Puts the shared player back to full volumes with vibration on. SetMasterVolumes
                // then applies the volumes to the sound and music players.
                player.FxVolume = player.MusicVolume = 1;
                player.GamepadVibration = true;
                player.SetMasterVolumes();
            }
        }

        [Fact]
        public void HighScoresListTheTableBestFirst()
        {
            GameData data = GameData.Instance;
            try
            {
                // A fresh GameData holds only the two scores entered below; the original is put
                // back in the finally block.
                GameData.Instance = new GameData();
                long points = GameData.CurrentPlayer.CurrentPoints;
                GameData.CurrentPlayer.CurrentPoints = 1200;
                // Each call records the player's current points. 1,200 is entered before 34,500,
                // yet the table must list 34,500 first. The player's points are set back
                // afterwards.
                GameData.Instance.CheckHighscore();
                GameData.CurrentPlayer.CurrentPoints = 34500;
                GameData.Instance.CheckHighscore();
                GameData.CurrentPlayer.CurrentPoints = points;

                this.screen.CurrentState = BoomScreen.State.ShowingHighscores;
                string name = GameData.CurrentPlayer.Name;
                Assert.Contains("1. | " + name + " | 34,500 | 2. | " + name + " | 1,200 | Return to Main Menu", this.fixture.Frame(this.screen));
            }
            finally
            {
                GameData.Instance = data;
            }
        }

        [Fact]
        public void CreditsScrollAndFadeAndTheEndSequenceHeadsThemWithCongratulations()
        {
            this.screen.CurrentState = BoomScreen.State.ShowingCredits;
            // On entering the credits only the Return option is drawn; after 30 updates the
            // scrolling credits appear above it.
            Assert.Equal("Return to Main Menu", this.fixture.Frame(this.screen));
            GameFixture.Hold(this.screen, 30);
            string frame = this.fixture.Frame(this.screen);
            Assert.StartsWith("Avatar Man | ", frame);
            Assert.EndsWith(" | Return to Main Menu", frame);

            this.screen.CurrentState = BoomScreen.State.ShowingEndSequence;
            // The end sequence puts CONGRATULATIONS! at the head of the same credits.
            GameFixture.Hold(this.screen, 30);
            Assert.StartsWith("CONGRATULATIONS! | Avatar Man |", this.fixture.Frame(this.screen));

            // scrolled up past the top, each line fades out and goes
            GameFixture.Hold(this.screen, 900);
            // After 900 more updates the heading has scrolled off and gone, while the closing line
            // is on screen.
            Assert.DoesNotContain("CONGRATULATIONS!", this.fixture.Frame(this.screen));
            Assert.Contains("Thank you for playing!", this.fixture.Frame(this.screen));
        }
    }
}
