/*
 * Checks how the game starts. The fixture's recorded output must show the intro, loading, start
 * screen and trial main menu in that order. Separate tests cover how the intro cut sequence ends
 * and how pressing A on the start screen picks the pad's player. Intro tests build fresh
 * IntroCutSequence instances and drive Update with the fixture's fixed GameTime step.
 */
using System;
using System.Linq;
using AvatarBoom;
using AvatarBoom.CutSequences;
using AvatarBoom.Data;
using AvatarBoom.Input;
using AvatarBoom.Screens;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarMan.Tests
{
    /// <summary>
    /// Starting the game: intro, loading, start screen, sign-in, main menu and exit.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        /// <summary>
        /// Shared fixture whose Output holds the console text of the example run.
        /// </summary>
        private readonly GameFixture fixture;

        public StartTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheReadmeExampleGoesFromTheIntroToTheMainMenuAndExits()
        {
            // The fixture ran the example through AvatarGame.Run, which returned.
            string[] lines = this.fixture.Output.Split('\n');
            // FindIndex returns -1 for a missing line, so the check below needs splash at 0 or
            // above, and the strict chain then fails whenever a later screen is missing or out of
            // order.
            int splash = Array.FindIndex(lines, l => l.Contains("[Textures\\SplashScreen]"));
            int loaded = Array.FindIndex(lines, l => l.StartsWith("Loading pictures... Done.") && l.Contains("Loading where you run... Done."));
            int start = Array.FindIndex(lines, l => l.StartsWith("Press \"Start\""));
            int menu = Array.FindIndex(lines, l => l.StartsWith(
                "Trial mode - progress won't be saved. | New Game | Buy Game | Options | High Scores | Credits | Exit Game | [Textures\\Title]"));
            // The full output is the failure message, which makes a wrong order easy to see.
            Assert.True(0 <= splash && splash < loaded && loaded < start && start < menu, this.fixture.Output);

            // signed in through the Guide, the gamer became the game's player; the trial chose no storage
            Assert.Equal(Environment.UserName, Gamer.SignedInGamers.Single().Gamertag);
            // The signed-in gamer's tag became the game's player name.
            Assert.Equal(Environment.UserName, GameData.CurrentPlayer.Name);
            // The trial selects no storage device.
            Assert.Equal(StorageDeviceState.NoSelection, Globals.Instance.StorageDeviceState);
            Assert.Null(Globals.Instance.StorageDevice);
        }

        [Fact]
        public void TheIntroEndsByItselfAfterFiveSecondsOrAtOnceOnStartAOrBack()
        {
            GameTime update = GameFixture.Step;
            IntroCutSequence intro = this.NewIntro();
            // 295 steps must stay short of the intro's five seconds, and 15 more must reach it.
            for (int i = 0; i < 295; i++)
                intro.Update(update);
            Assert.Equal(CutSequence.State.Normal, intro.CurrentState);
            for (int i = 0; i < 15; i++)
                intro.Update(update);
            Assert.Equal(CutSequence.State.Skip, intro.CurrentState);

            foreach (Buttons button in new[] { Buttons.Start, Buttons.A, Buttons.Back })
            {
                intro = this.NewIntro();
                // One update runs before any input is given.
                intro.Update(update);
                // B isn't a skip button, so the intro keeps running.
                intro.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.B), PlayerIndex.One, true);
                Assert.Equal(CutSequence.State.Normal, intro.CurrentState);
                intro.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button), PlayerIndex.One, true);
                // The skip shows only after the next Update.
                intro.Update(update);
                Assert.Equal(CutSequence.State.Skip, intro.CurrentState);
            }
        }

        [Fact]
        public void AOnTheStartScreenTakesThePadsPlayerToTheSignIn()
        {
            // Cleared so the test can see the start screen set it.
            Globals.Instance.PlayerIndex = null;
            BoomScreen screen = new BoomScreen(this.fixture.Game, BoomScreen.State.ShowingStartScreen);
            try
            {
                Assert.Contains("Press \"Start\"", this.fixture.Frame(screen));
                // A pad state with no buttons pressed chooses no player.
                screen.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0), PlayerIndex.Two, false);
                Assert.Null(Globals.Instance.PlayerIndex);
                // A on pad Two makes Two the game's player index.
                screen.OnGamepadStateChange(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A), PlayerIndex.Two, true);
                Assert.Equal(PlayerIndex.Two, Globals.Instance.PlayerIndex);
            }
            finally
            {
                screen.Dispose();
                // Put back to One, which the other tests in the collection use.
                Globals.Instance.PlayerIndex = PlayerIndex.One;
            }
        }

        private IntroCutSequence NewIntro()
        {
            // Each intro gets its own graphics manager on a new AvatarGame, and an input component
            // on the fixture's game.
            return new IntroCutSequence(new GraphicsDeviceManager(new AvatarGame()), new GamepadInputComponent(this.fixture.Game));
        }
    }
}
