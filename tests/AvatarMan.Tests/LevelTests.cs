/*
 * Plays the levels through BoomScreen, driving each screen as the game loop does with
 * GameFixture.Hold and reading its drawn text with GameFixture.Frame. The tests read the screen's
 * fields (avatars, tiles left, map squares, points) to check walking, lighting tiles, winning and
 * the next level, enemy paths, speed and free tiles, being caught, vibration and the pad
 * disconnecting. Cover and WalkTo steer the avatar square by square from the level's map, and both
 * stop as soon as the screen leaves Normal. Each test disposes the screens it makes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AvatarBoom.Avatars;
using AvatarBoom.Data;
using AvatarBoom.Resources;
using AvatarBoom.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace AvatarMan.Tests
{
    /// <summary>
    /// Playing the levels of Levels.xml: walking, lighting, enemies, winning, losing and pausing.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture fixture;

        public LevelTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // Runs before every test, because the fixture's player is shared by all tests in the
            // collection.
            GameData.CurrentPlayer.ResetProgress();
        }

        [Fact]
        public void EveryLevelLoadsWithItsStartTilesAndEnemies()
        {
            for (int index = 0; index < LevelResources.GetLevelCount(); index++)
            {
                BoomScreen screen = this.fixture.Level(index);
                Level level = screen.currentLevel;
                // The avatar must start at the level's initialAvatarY (line) and initialAvatarX
                // (column). Enemies must start in the order the level lists them.
                Assert.Equal(index, LevelResources.GetLevelIndex(level));
                Assert.Equal(new[] { level.initialAvatarY, level.initialAvatarX }, new[] { screen.playerAvatar.gridLine, screen.playerAvatar.gridCol });
                // Every map square that is neither 1 nor -1 counts as a tile to light. For
                // example, a map of 40 squares with 15 of them 1 or -1 gives 25.
                Assert.Equal(level.map.Cast<int>().Count(square => square != 1 && square != -1), screen.tilesLeft);
                Assert.InRange(screen.enemyAvatars.Count, 0, 6);
                for (int i = 0; i < level.enemies.Count; i++)
                    Assert.Equal(new[] { level.enemies[i].gridY, level.enemies[i].gridX }, new[] { screen.enemyAvatars[i].gridLine, screen.enemyAvatars[i].gridCol });
                // Level indices 0 to 9 use colour key 'B', and every later index uses 'G'.
                Assert.Equal(index < 10 ? 'B' : 'G', screen.colorKey);
                screen.Dispose();
            }
        }

        [Fact]
        public void NewGameOpensTheTutorialAndWalkingLightsTilesCountsStepsAndStopsAtWalls()
        {
            BoomScreen menu = new BoomScreen(this.fixture.Game, BoomScreen.State.ShowingMainMenu);
            // CurrentLevel is set away from 0 so that the check after New Game proves the game
            // went back to the first level.
            GameData.CurrentPlayer.CurrentLevel = 3;
            // Steps through the options until New Game is selected, whatever order the menu lists
            // them in.
            while (menu.ActiveMenu.SelectedOption.Tag != "NewGame")
                menu.ActiveMenu.SelectNextOption(false);
            menu.MenuClick(GameFixture.Released, PlayerIndex.One);
            Assert.Equal(BoomScreen.NextState.Level, menu.CurrentNextState);
            menu.Dispose();

            // The screen that follows New Game must open level 0 paused on its tutorial text.
            BoomScreen screen = new BoomScreen(this.fixture.Game, BoomScreen.State.Normal);
            Assert.Equal(0, LevelResources.GetLevelIndex(screen.currentLevel));
            Assert.Equal(BoomScreen.State.Paused, screen.CurrentState);
            // the camera keeps the screen's own aspect ratio, 1280x720
            Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), 1280f / 720, 1, 5000), screen.projectionMatrix);
            Assert.StartsWith("Avoid the enemy avatars! | Run over all the tiles | to complete a level!", this.fixture.Frame(screen));
            // The tutorial's selected option is ReturnFromPause, and clicking it puts the screen
            // into Normal play.
            Assert.Equal("ReturnFromPause", screen.ActiveMenu.SelectedOption.Tag);
            screen.MenuClick(GameFixture.Released, PlayerIndex.One);
            Assert.Equal(BoomScreen.State.Normal, screen.CurrentState);
            int tiles = screen.tilesLeft;
            Assert.StartsWith("Tiles left | " + tiles + " | Steps taken | 0 | Points | 0", this.fixture.Frame(screen));
            Thread.Sleep(550);

            // the start has walls above and to its left: the avatar goes no further than its square's centre
            PlayerAvatar player = screen.playerAvatar;
            // The start square is recorded so the wall checks can show that holding up and then
            // left for 30 updates each moves the avatar off nothing.
            int line = player.gridLine, column = player.gridCol;
            GameFixture.Hold(screen, 30, Buttons.DPadUp);
            GameFixture.Hold(screen, 30, Buttons.DPadLeft);
            Assert.Equal(new[] { line, column }, new[] { player.gridLine, player.gridCol });
            // The avatar may end up to 5 units past its centre in X, but within 1 unit of it in Z.
            Assert.InRange(player.Position.X, player.centerX - 1, player.centerX + 5);
            Assert.InRange(player.Position.Z, player.centerZ - 1, player.centerZ + 1);
            // the start itself is lit, for 100 points
            Assert.Equal(tiles - 1, screen.tilesLeft);
            Assert.Equal(100, screen.levelInfoManager.GetTotalPoints());

            // Goes right unless the square to the right is a wall (1), and otherwise goes down.
            // The asserts below follow whichever way was taken.
            Buttons way = screen.currentLevel.map[line, column + 1] != 1 ? Buttons.DPadRight : Buttons.DPadDown;
            GameFixture.Hold(screen, 30, way);
            Assert.Equal(Avatar.AnimationType.CustomAnimationXNA, player.CurrentAnimationType);
            Assert.Equal(way == Buttons.DPadRight ? column + 1 : column, player.gridCol);
            Assert.Equal(way == Buttons.DPadDown ? line + 1 : line, player.gridLine);
            Assert.Equal(tiles - 2, screen.tilesLeft);
            // The second tile adds 300, so the points go from 100 to 400.
            Assert.Equal(100 + 300, screen.levelInfoManager.GetTotalPoints());
            Assert.True(player.stepsTaken > 0);

            // released, the avatar stops and stands
            Thread.Sleep(120);
            // One update with no buttons held is the release that must set the standing animation
            // back.
            GameFixture.Hold(screen, 1);
            Assert.Equal(Avatar.AnimationType.Preset, player.CurrentAnimationType);
            int steps = player.stepsTaken;
            GameFixture.Hold(screen, 30);
            // Thirty more idle updates must add no steps.
            Assert.Equal(steps, player.stepsTaken);
            screen.Dispose();
        }

        [Fact]
        public void WinningShowsTheRunAndNextLevelCarriesThePointsLeavingThePausedTimeOut()
        {
            // Measures real time over the whole test, so timeTaken can be compared with it after
            // the pause below.
            Stopwatch clock = Stopwatch.StartNew();
            // Level skips the tutorial pause, so play starts in Normal at once.
            BoomScreen screen = this.fixture.Level(0);
            Thread.Sleep(550);

            // Start pauses: the music with it, and the trial's pause menu offers Buy Game
            GameFixture.Hold(screen, 1);
            Assert.StartsWith("Sound\\Song\\Song", MediaPlayer.Queue.ActiveSong.Name);
            GameFixture.Hold(screen, 1, Buttons.Start);
            Assert.Equal(BoomScreen.State.Paused, screen.CurrentState);
            Assert.Equal(MediaState.Paused, MediaPlayer.State);
            Assert.Contains("Buy Game | Continue | Restart Level | Return to Main Menu", this.fixture.Frame(screen));
            Thread.Sleep(1100);
            GameFixture.Hold(screen, 1);
            GameFixture.Hold(screen, 1, Buttons.B);
            Assert.Equal(BoomScreen.State.Normal, screen.CurrentState);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);

            // Lighting the last reachable tile must end the level as LevelWon with no tiles left.
            Cover(screen);
            Assert.Equal(BoomScreen.State.LevelWon, screen.CurrentState);
            Assert.Equal(0, screen.tilesLeft);
            // The paused time must be left out of timeTaken, so timeTaken trails the stopwatch by
            // more than 1000 ms.
            Assert.True(screen.timeTaken.TotalMilliseconds < clock.ElapsedMilliseconds - 1000);

            long points = screen.levelInfoManager.GetTotalPoints();
            for (int i = 0; i < 200; i++)
                screen.Draw();
            string frame = this.fixture.Frame(screen);
            // "##,0" groups thousands, so 4500 points print as "4,500" under a culture that groups
            // with commas.
            Assert.Contains("You win! | Your Run | Points: " + points.ToString("##,0") + " | Steps: " + screen.playerAvatar.stepsTaken, frame);
            Assert.Contains("Best Run | Max. Points: " + points.ToString("##,0"), frame);
            Assert.Contains("Tell a Friend | Next Level | Restart Level | Return to Main Menu", frame);

            // Tell a Friend composes the run's message
            Thread.Sleep(500);
            // The win menu is expected to start on Next Level: one step back selects Tell a
            // Friend, and one step forward from there returns to Next Level.
            screen.ActiveMenu.SelectPreviousOption();
            string output = GameFixture.StandardOutput(() => screen.MenuClick(GameFixture.Released, PlayerIndex.One));
            // "{0:N3}s" gives three decimals, so 12.3456 seconds reads "12.346s"; level index 0 is
            // named "level 1" in the message.
            Assert.Equal("Guide: compose message: It only took me " + string.Format("{0:N3}s", screen.timeTaken.TotalSeconds) + " and "
                + screen.playerAvatar.stepsTaken + " steps to finish level 1 of Avatar Man. Can you do better?", output.Trim());

            screen.ActiveMenu.SelectNextOption(false);
            screen.MenuClick(GameFixture.Released, PlayerIndex.One);
            Assert.Equal(BoomScreen.NextState.Level, screen.CurrentNextState);
            screen.Dispose();
            // The screen opened after Next Level must be on index 1, with the won level's points
            // carried into the player's CurrentPoints.
            screen = new BoomScreen(this.fixture.Game, BoomScreen.State.Normal);
            Assert.Equal(1, GameData.CurrentPlayer.CurrentLevel);
            Assert.Equal(points, GameData.CurrentPlayer.CurrentPoints);
            screen.Dispose();
        }

        [Fact]
        public void AnEnemyWalksItsPathAndTurnsBackAtItsEnd()
        {
            // level 3: the second enemy patrols row 5 from column 1 to 9, away from the avatar
            BoomScreen screen = this.fixture.Level(2);
            EnemyAvatar enemy = screen.enemyAvatars[1];
            // Path points are (column, line): X is the grid column and Y the row.
            Assert.Equal(new[] { new Vector2(1, 5), new Vector2(9, 5) }, enemy.path);
            // end holds the first update at which the enemy reaches column 9, and back holds the
            // first later update at which it is at column 1. The loop ends at back or after 2000
            // updates, and the enemy's row must stay 5 throughout.
            int end = 0, back = 0;
            for (int i = 1; i < 2000 && back == 0; i++)
            {
                GameFixture.Hold(screen, 1);
                Assert.Equal(5, enemy.gridLine);
                if (end == 0 && enemy.gridCol == 9)
                    end = i;
                if (end != 0 && enemy.gridCol == 1)
                    back = i;
            }
            Assert.NotEqual(0, back);
            // Still Normal, so this enemy never reached the avatar.
            Assert.Equal(BoomScreen.State.Normal, screen.CurrentState);
            screen.Dispose();
        }

        [Fact]
        public void ASpeedTileMakesTheEnemiesThatWalkOverItFaster()
        {
            GameData.CurrentPlayer.CurrentLevel = 2;
            BoomScreen screen = new BoomScreen(this.fixture.Game, BoomScreen.State.Normal);
            // Opened directly in Normal, level 2 must still show its first speed tile's
            // explanation; the click below dismisses it.
            Assert.True(screen.currentLevel.firstSpeedTile);
            Assert.StartsWith("[Textures\\Floor2] | When you activate this tile | the enemies that walk over it | will become faster.", this.fixture.Frame(screen));
            screen.MenuClick(GameFixture.Released, PlayerIndex.One);
            Thread.Sleep(550);

            // down onto the speed tile in the enemy's row, and back up before the enemy comes
            EnemyAvatar enemy = screen.enemyAvatars[0];
            float fastest = 0;
            bool passed = false;
            // The avatar goes down from (2,5) onto the speed tile at (3,5) and back up to (1,5).
            foreach (int[] square in new[] { new[] { 2, 5 }, new[] { 3, 5 }, new[] { 2, 5 }, new[] { 1, 5 } })
                WalkTo(screen, square[0], square[1]);
            Assert.True(screen.mapSquares[3, 5].Pressed);
            for (int i = 0; i < 600; i++)
            {
                Vector3 position = enemy.Position;
                GameFixture.Hold(screen, 1);
                // Each update measures the enemy's movement across the floor in the X-Z plane,
                // ignoring height.
                float distance = new Vector2(enemy.Position.X - position.X, enemy.Position.Z - position.Z).Length();
                // passed stays true once the enemy has reached column 5 or gone further left.
                // Before that, every step must be under 2 units.
                passed = passed || enemy.gridCol <= 5;
                Assert.True(distance < 2 || passed, "fast before the tile, at column " + enemy.gridCol);
                fastest = Math.Max(fastest, distance);
            }
            // After crossing the pressed tile, at least one step must reach 3 units.
            Assert.True(fastest >= 3, "fastest step " + fastest);
            Assert.Equal(BoomScreen.State.Normal, screen.CurrentState);
            screen.Dispose();
        }

        [Fact]
        public void AFreeTileFreesTheEnemyThatWalksOverItToCatchTheAvatar()
        {
            GameData.CurrentPlayer.CurrentLevel = 3;
            BoomScreen screen = new BoomScreen(this.fixture.Game, BoomScreen.State.Normal);
            Assert.StartsWith("[Textures\\Floor3] | When you activate this tile | the enemies that walk over it | will be freed.", this.fixture.Frame(screen));
            screen.MenuClick(GameFixture.Released, PlayerIndex.One);
            Thread.Sleep(550);

            // up onto the free tile in the first enemy's row, and back down to the start, off every path
            foreach (int[] square in new[] { new[] { 4, 5 }, new[] { 3, 5 }, new[] { 4, 5 }, new[] { 5, 5 } })
                WalkTo(screen, square[0], square[1]);
            // Idles for up to 5000 updates until the screen leaves Normal.
            for (int i = 0; i < 5000 && screen.CurrentState == BoomScreen.State.Normal; i++)
                GameFixture.Hold(screen, 1);
            Assert.Equal(BoomScreen.State.LevelLost, screen.CurrentState);
            // The first enemy must catch the avatar on its start square (5,5), which the test says
            // is off every path, so that enemy left its path after crossing the free tile.
            Assert.Equal(new[] { 5, 5 }, new[] { screen.enemyAvatars[0].gridLine, screen.enemyAvatars[0].gridCol });
            screen.Dispose();
        }

        [Fact]
        public void AnEnemyReachingTheAvatarLosesTheLevelAndRestartBringsItBackWhole()
        {
            // Vibration is cleared first, so the full (1,1) seen after losing can only come from
            // being caught.
            GamePad.SetVibration(PlayerIndex.One, 0, 0);
            BoomScreen screen = this.fixture.Level(1);
            // With the avatar left idle on level 1, an enemy must reach it within 1000 updates.
            for (int i = 0; i < 1000 && screen.CurrentState == BoomScreen.State.Normal; i++)
                GameFixture.Hold(screen, 1);
            Assert.Equal(BoomScreen.State.LevelLost, screen.CurrentState);
            Assert.Equal(MediaState.Paused, MediaPlayer.State);
            Assert.Equal(new Vector2(1, 1), GamePad.GetVibration(PlayerIndex.One));
            string frame = this.fixture.Frame(screen);
            Assert.StartsWith("You were caught. | Tiles left |", frame);
            Assert.EndsWith("Restart Level | Return to Main Menu", frame);

            // After being caught, Restart Level is selected by default.
            Assert.Equal("RestartLevel", screen.ActiveMenu.SelectedOption.Tag);
            screen.MenuClick(GameFixture.Released, PlayerIndex.One);
            Assert.Equal(BoomScreen.NextState.Level, screen.CurrentNextState);
            screen.Dispose();
            screen = new BoomScreen(this.fixture.Game, BoomScreen.State.Normal);
            Assert.Equal(1, LevelResources.GetLevelIndex(screen.currentLevel));
            // After restarting, every tile is unlit again (tilesLeft equals the level's stepCount)
            // and the enemy is back at its start (3,7).
            Assert.Equal(screen.currentLevel.stepCount, screen.tilesLeft);
            Assert.Equal(new[] { 3, 7 }, new[] { screen.enemyAvatars[0].gridLine, screen.enemyAvatars[0].gridCol });
            screen.Dispose();
        }

        [Fact]
        public void WithVibrationOffThePadDoesNotVibrate()
        {
            BoomScreen screen = this.fixture.Level(1);
            try
            {
                GamePad.SetVibration(PlayerIndex.One, 0, 0);
                // With vibration turned off, even a full-strength VibrateGamepad call must leave
                // both motors at zero. The finally block turns it back on for the other tests.
                GameData.CurrentPlayer.GamepadVibration = false;
                screen.VibrateGamepad(1000, 1, 1);
                Assert.Equal(Vector2.Zero, GamePad.GetVibration(PlayerIndex.One));
            }
            finally
            {
                GameData.CurrentPlayer.GamepadVibration = true;
                screen.Dispose();
            }
        }

        [Fact]
        public void ThePadDisconnectingDuringPlayPausesTheLevel()
        {
            BoomScreen screen = this.fixture.Level(1);
            // Only player one's pad pauses the game: a disconnect on player two leaves play in
            // Normal.
            screen.OnGamepadConnectionStateChange(new GamePadState(), PlayerIndex.Two);
            Assert.Equal(BoomScreen.State.Normal, screen.CurrentState);
            screen.OnGamepadConnectionStateChange(new GamePadState(), PlayerIndex.One);
            Assert.Equal(BoomScreen.State.Paused, screen.CurrentState);
            screen.Dispose();
        }

        /// <summary>Walks the avatar over every floor tile it can reach, depth first, while the level is played.</summary>
        private static void Cover(BoomScreen screen)
        {
            // The visited grid matches the level's size of lines by columns.
            Cover(screen, screen.playerAvatar.gridLine, screen.playerAvatar.gridCol, new bool[screen.currentLevel.lines, screen.currentLevel.columns]);
        }

        private static void Cover(BoomScreen screen, int line, int column, bool[,] visited)
        {
            // Marks this square, then tries right, down, left and up in turn. Each unvisited floor
            // neighbour (not 1 or -1) is walked into, covered and walked back from, so every move
            // WalkTo makes is to an adjacent square. Once the level is won the state leaves Normal
            // and no more moves are made.
            visited[line, column] = true;
            foreach (int[] step in new[] { new[] { 0, 1 }, new[] { 1, 0 }, new[] { 0, -1 }, new[] { -1, 0 } })
            {
                int nextLine = line + step[0], nextColumn = column + step[1];
                int square = screen.currentLevel.map[nextLine, nextColumn];
                if (square != 1 && square != -1 && !visited[nextLine, nextColumn] && screen.CurrentState == BoomScreen.State.Normal)
                {
                    WalkTo(screen, nextLine, nextColumn);
                    Cover(screen, nextLine, nextColumn, visited);
                    WalkTo(screen, line, column);
                }
            }
        }

        /// <summary>Holds the way to a neighbouring square until the avatar stands at its centre.</summary>
        private static void WalkTo(BoomScreen screen, int line, int column)
        {
            PlayerAvatar player = screen.playerAvatar;
            // The line is compared first, then the column. Every caller passes a neighbouring
            // square, so exactly one of them differs.
            Buttons way = line < player.gridLine ? Buttons.DPadUp : line > player.gridLine ? Buttons.DPadDown
                : column < player.gridCol ? Buttons.DPadLeft : Buttons.DPadRight;
            bool across = way == Buttons.DPadLeft || way == Buttons.DPadRight;
            for (int i = 0; i < 100 && screen.CurrentState == BoomScreen.State.Normal; i++)
            {
                // The avatar has arrived when it is on the target square and within 1 unit of its
                // centre along the axis it is moving on; the other axis is not checked. After 100
                // updates it gives up without failing.
                if (player.gridLine == line && player.gridCol == column
                    && Math.Abs(across ? player.centerX - player.Position.X : player.centerZ - player.Position.Z) <= 1)
                    return;
                GameFixture.Hold(screen, 1, way);
            }
        }
    }
}
