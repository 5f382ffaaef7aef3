/*
 * Checks that GameData keeps a separate record for each signed-in player, keeps each per-level
 * best on its own, trims the high-score table to ten, and reads back what it saves. Each test runs
 * inside a Sandbox. Given a trial mode, the Sandbox points the storage root at a fresh temporary
 * folder and selects a device through Guide. It always restores the process-wide settings
 * afterwards. Because that state is static (environment, Globals, GameData.CurrentPlayer, culture,
 * trial mode), the class belongs to the xUnit collection "Game", whose tests do not run in
 * parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AvatarBoom.Data;
using GameGlobals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace AvatarMan.Tests
{
    /// <summary>
    /// The saved data: players, level bests and high scores, and when they are saved.
    /// </summary>
    [Collection("Game")]
    public class GameDataTests
    {
        public GameDataTests(GameFixture fixture) { }

        /// <summary>Keeps the player and culture; given a trial mode, selects a device on a fresh folder as AvatarGame does.</summary>
        internal sealed class Sandbox : IDisposable
        {
            public readonly string Root = Path.Combine(Path.GetTempPath(), "AvatarManTests-" + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// The previous value, null when the variable was unset, is put back in Dispose;
            /// setting it to null there removes the variable again.
            /// </summary>
            private readonly string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
            private readonly StorageDevice device = Globals.Instance.StorageDevice;
            private readonly StorageDeviceState state = Globals.Instance.StorageDeviceState;
            private readonly Player player = GameData.CurrentPlayer;
            private readonly CultureInfo culture = CultureInfo.CurrentCulture;

            public Sandbox(bool? trial = null)
            {
                // Without a trial mode nothing is selected, and the test runs on whatever device
                // and state Globals already hold; only tests that never call Save use this.
                if (trial == null)
                    return;
                Guide.SimulateTrialMode = trial.Value;
                // The device reads XNA_STORAGE_ROOT when it is created, so the variable must be
                // set before the selector runs.
                Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", this.Root);
                try { Globals.Instance.StorageDevice = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(PlayerIndex.One, null, null)); }
                catch { this.Dispose(); throw; }
                Globals.Instance.StorageDeviceState = StorageDeviceState.Selected;
            }

            public void Dispose()
            {
                Guide.SimulateTrialMode = true;
                Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", this.root);
                Globals.Instance.StorageDevice = this.device;
                Globals.Instance.StorageDeviceState = this.state;
                GameData.CurrentPlayer = this.player;
                CultureInfo.CurrentCulture = this.culture;
                // The folder may already be gone, as after ADisconnectedDeviceFailsTheSave deletes
                // it, or may never have been made when no trial mode was given.
                if (Directory.Exists(this.Root))
                    Directory.Delete(this.Root, true);
            }
        }

        private static KeyValuePair<string, long> Score(string name, long points) => new KeyValuePair<string, long>(name, points);

        private static (long, int, TimeSpan) Best(LevelInfo best) => (best.Highscore, best.MinimumSteps, best.BestTime);

        [Fact]
        public void WhatIsSavedIsReadBackByANewGameDataInAnyCulture()
        {
            using (new Sandbox(trial: false))
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // decimal comma
                GameData data = new GameData();
                data.SignPlayer("Second");
                (GameData.CurrentPlayer.CurrentLevel, GameData.CurrentPlayer.CurrentPoints) = (2, 900);
                data.CheckHighscore();
                data.SignPlayer("First");
                Player p = GameData.CurrentPlayer;
                (p.CurrentLevel, p.CurrentPoints, p.FxVolume, p.MusicVolume, p.GamepadVibration) = (4, 12345, 0.3f, 0.7f, false);
                // The best goes to level 4, the player's current level, which is why key 4 is
                // looked up below.
                data.CheckLevelInfo(5000, TimeSpan.FromSeconds(42.5), 77);
                data.CheckHighscore();
                Assert.True(data.Save());

                GameData loaded = new GameData();
                loaded.SignPlayer("First");
                p = GameData.CurrentPlayer;
                Assert.Equal((4, 12345L, 0.3f, 0.7f, false), (p.CurrentLevel, p.CurrentPoints, p.FxVolume, p.MusicVolume, p.GamepadVibration));
                loaded.SignPlayer("Second");
                Assert.Equal((2, 900L), (GameData.CurrentPlayer.CurrentLevel, GameData.CurrentPlayer.CurrentPoints));
                Assert.Equal((5000L, 77, TimeSpan.FromSeconds(42.5)), Best(loaded.LevelInfos.Single(l => l.Key == 4).Value));
                // First's 12345 ranks above Second's 900 even though Second's score was checked
                // first.
                Assert.Equal(new[] { Score("First", 12345), Score("Second", 900) }, loaded.Highscores);
            }
        }

        [Fact]
        public void ATrialSavesNothingButSaysItDid()
        {
            using (Sandbox sandbox = new Sandbox(trial: true))
            {
                GameData data = new GameData();
                data.SignPlayer("First");
                data.CheckLevelInfo(100, TimeSpan.FromSeconds(9), 9);
                Assert.True(data.Save());
                // The device's constructor made this folder, so GetFiles finds it; the assertion
                // shows that Save wrote nothing into it.
                Assert.Empty(Directory.GetFiles(sandbox.Root, "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ADisconnectedDeviceFailsTheSave()
        {
            using (Sandbox sandbox = new Sandbox(trial: false))
            {
                GameData data = new GameData();
                data.SignPlayer("First");
                // Removing the root makes the device report itself disconnected, and Save then
                // returns false instead of throwing.
                Directory.Delete(sandbox.Root, true);
                Assert.False(data.Save());
            }
        }

        [Fact]
        public void EachBestOfALevelIsKeptOnItsOwn()
        {
            using (new Sandbox())
            {
                GameData data = new GameData();
                data.SignPlayer("First");
                GameData.CurrentPlayer.CurrentLevel = 3;
                data.CheckLevelInfo(1000, TimeSpan.FromSeconds(60), 50);
                data.CheckLevelInfo(2000, TimeSpan.FromSeconds(70), 60); // more points only
                data.CheckLevelInfo(500, TimeSpan.FromSeconds(80), 40);  // fewer steps only
                data.CheckLevelInfo(100, TimeSpan.FromSeconds(30), 90);  // a shorter time only
                GameData.CurrentPlayer.CurrentLevel = 4;
                data.CheckLevelInfo(10, TimeSpan.FromSeconds(99), 99);

                // Each field keeps its own best across the calls: points 2000 from the second
                // call, steps 40 from the third, time 30 s from the fourth, though no single call
                // had all three.
                Assert.Equal((2000L, 40, TimeSpan.FromSeconds(30)), Best(data.LevelInfos[3]));
                // A level's first result sets all three values, even poor ones.
                Assert.Equal((10L, 99, TimeSpan.FromSeconds(99)), Best(data.LevelInfos[4]));
            }
        }

        [Fact]
        public void TheHighscoreTableKeepsTheTenBestBestFirst()
        {
            long[] points = { 500, 1200, 300, 900, 1500, 100, 700, 1100, 200, 1300, 800, 50 };
            using (new Sandbox())
            {
                GameData data = new GameData();
                for (int i = 0; i < points.Length; i++)
                {
                    data.SignPlayer("P" + i);
                    GameData.CurrentPlayer.CurrentPoints = points[i];
                    data.CheckHighscore();
                }
                // Of the twelve, 100 (P5) and 50 (P11) drop out; the expected table starts 1500
                // P4, 1300 P9, 1200 P1 and ends 300 P2, 200 P8.
                Assert.Equal(points.Select((p, i) => Score("P" + i, p)).OrderByDescending(s => s.Value).Take(10), data.Highscores);
            }
        }
    }
}
