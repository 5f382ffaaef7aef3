/*
 * Exercises progress through the game on the shared "Game" fixture: the trial ending after the
 * sixth level, winning the last level, saving and resuming in the full version, and a storage
 * device that can't be written. Most tests put a BoomScreen straight into the won state, click the
 * menu, and check the next state, the rendered frame text and the current player's data. The save
 * test instead runs a whole AvatarGame from a scripted input string. Tests that replace the static
 * GameData.Instance keep the previous one and put it back in a finally block, because every test
 * in the collection shares it.
 */
using System;
using System.IO;
using System.Linq;
using AvatarBoom;
using AvatarBoom.Data;
using AvatarBoom.Resources;
using AvatarBoom.Screens;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace AvatarMan.Tests
{
    /// <summary>
    /// Progress through the game: the trial's end, the last level, and the full version's saving.
    /// </summary>
    [Collection("Game")]
    public class ProgressTests
    {
        /// <summary>
        /// Shared fixture that supplies the game, level screens, frame text and console capture.
        /// </summary>
        private readonly GameFixture fixture;

        public ProgressTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds a new instance for each test, so this reset runs before every test, on
            // whatever GameData.Instance holds at that moment.
            GameData.CurrentPlayer.ResetProgress();
        }

        [Fact]
        public void AfterTheSixthLevelTheTrialEndsAndBuyGameBuysNothing()
        {
            BoomScreen screen = this.fixture.Level(5);
            // Setting LevelWon directly skips playing the level, so the click below is handled as
            // the won-level menu.
            screen.CurrentState = BoomScreen.State.LevelWon;
            screen.MenuClick(GameFixture.Released, PlayerIndex.One);
            Assert.Equal(BoomScreen.State.ShowingTrialEnd, screen.CurrentState);
            // Frame text lists textures in brackets and menu items separated by " | ".
            Assert.Equal("[Textures\\TrialEnd] | Buy Game | Return to Main Menu", this.fixture.Frame(screen));

            // The click lands on Buy Game, and the console output it writes is captured for the
            // check below.
            string output = GameFixture.StandardOutput(() => screen.MenuClick(GameFixture.Released, PlayerIndex.One));
            Assert.Equal("Guide: the marketplace was shown; nothing was bought.", output.Trim());
            // Nothing was bought, so the game stays in trial mode.
            Assert.True(Guide.IsTrialMode);
            screen.Dispose();
        }

        [Fact]
        public void WinningTheLastLevelEntersTheTotalInTheHighScoresAndShowsTheEndSequence()
        {
            GameData data = GameData.Instance;
            try
            {
                // A fresh GameData starts with an empty high-score table, so Single() finds
                // exactly the entry this win adds.
                GameData.Instance = new GameData();
                GameData.CurrentPlayer.CurrentPoints = 5000;
                // Level indices start at zero, so count - 1 is the last level.
                BoomScreen screen = this.fixture.Level(LevelResources.GetLevelCount() - 1);
                // Advances the screen one step before the level's total is read.
                GameFixture.Hold(screen, 1);
                // Read before the click, so if the level totals 300 the player ends with 5300 and
                // the high score is 5300.
                long points = screen.levelInfoManager.GetTotalPoints();
                screen.CurrentState = BoomScreen.State.LevelWon;
                screen.MenuClick(GameFixture.Released, PlayerIndex.One);
                // The last level leads to the end sequence rather than another level.
                Assert.Equal(BoomScreen.NextState.EndSequence, screen.CurrentNextState);
                Assert.Equal(5000 + points, GameData.CurrentPlayer.CurrentPoints);
                Assert.Equal(GameData.CurrentPlayer.Name, GameData.Instance.Highscores.Single().Key);
                Assert.Equal(5000 + points, GameData.Instance.Highscores.Single().Value);
                screen.Dispose();

                // A separate screen shows the end sequence; it is held 30 steps before its frame
                // is read.
                screen = new BoomScreen(this.fixture.Game, BoomScreen.State.ShowingEndSequence);
                GameFixture.Hold(screen, 30);
                Assert.StartsWith("CONGRATULATIONS! | Avatar Man |", this.fixture.Frame(screen));
                screen.Dispose();
            }
            finally
            {
                GameData.Instance = data;
            }
        }

        [Fact]
        public void TheFullVersionSavesOnTheChosenDeviceAndContinueGameResumesTheSavedLevel()
        {
            GameData data = GameData.Instance;
            // The sandbox's Root directory is where the save file is expected; it is disposed when
            // the using block ends.
            using (GameDataTests.Sandbox sandbox = new GameDataTests.Sandbox(false))
            {
                try
                {
                    GameData saved = new GameData();
                    // The current player's level and points set next are the values Save must
                    // write and the game must load back.
                    saved.SignPlayer(Environment.UserName);
                    GameData.CurrentPlayer.CurrentLevel = 3;
                    GameData.CurrentPlayer.CurrentPoints = 2500;
                    Assert.True(saved.Save());
                    // Clearing the instance makes the game load its data from the chosen device
                    // instead of reusing this object.
                    GameData.Instance = null;

                    // sign in and choose the device, Continue Game, the pause menu's Return to Main Menu, Exit Game
                    string output = GameFixture.Run(new AvatarGame(),
                        "Start\n- 240\nStart\n- 150\nA\n- 150\nDPadDown\nDPadDown\nA\n- 150\nDPadUp\nDPadUp\nA\n");
                    // The full version's menu has Continue Game and no Buy Game.
                    Assert.Contains("New Game | Continue Game | Options | High Scores | Credits | Exit Game | [Textures\\Title]", output);
                    Assert.DoesNotContain("Trial mode", output);
                    // The pause menu appears, showing that Continue Game put the player into a
                    // level.
                    Assert.Contains("will be freed. | Continue | Restart Level | Return to Main Menu", output);
                    Assert.Equal(StorageDeviceState.Selected, Globals.Instance.StorageDeviceState);
                    Assert.Equal(3, GameData.CurrentPlayer.CurrentLevel);
                    Assert.Equal(2500, GameData.CurrentPlayer.CurrentPoints);
                    // The save file is expected under the sandbox root, in an "Avatar Man" folder.
                    Assert.True(File.Exists(Path.Combine(sandbox.Root, "Avatar Man", "AvatarMan.xml")));
                }
                finally
                {
                    GameData.Instance = data;
                }
            }
        }

        [Fact]
        public void ADeviceThatCantBeWrittenSendsThePlayerToTheStartScreenWithItsMessage()
        {
            GameData data = GameData.Instance;
            using (GameDataTests.Sandbox sandbox = new GameDataTests.Sandbox(false))
            {
                try
                {
                    GameData.Instance = new GameData();
                    BoomScreen screen = this.fixture.Level(0);
                    screen.CurrentState = BoomScreen.State.LevelWon;
                    // Deleting the storage root before the click makes saving after the win fail.
                    Directory.Delete(sandbox.Root, true);
                    screen.MenuClick(GameFixture.Released, PlayerIndex.One);
                    Assert.Equal(BoomScreen.NextState.StartScreen, screen.CurrentNextState);
                    screen.Dispose();

                    // A new start screen shows the message left in Globals by the failed save.
                    screen = new BoomScreen(this.fixture.Game, BoomScreen.State.ShowingStartScreen);
                    Assert.Contains("Press \"Start\" | [Textures\\Title] | You have been returned to the start screen | because your chosen storage device",
                        this.fixture.Frame(screen));
                    screen.Dispose();
                }
                finally
                {
                    GameData.Instance = data;
                    // Clears the message so later start screens in the collection don't show it.
                    Globals.Instance.StartScreenMessage = null;
                }
            }
        }
    }
}
