using System;
using System.IO;
using AvatarBoom;
using AvatarBoom.Data;
using AvatarBoom.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarMan.Tests
{
    /// <summary>
    /// The game as the README starts it, run once on the README's example input: it leaves the
    /// game loaded, its gamer signed in and GameData's player made, for the tests to go on from.
    /// </summary>
    public class GameFixture
    {
        /// <summary>
        /// Each line holds its buttons for the given updates, then releases for one: "- 60" is 61
        /// updates, about a second, and "Start" is one press.
        /// </summary>
        public const string Example = "- 60\nStart\n- 240\nStart\n- 150\nDPadUp\nA\n";
        public static readonly GamePadState Released = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0);
        /// <summary>
        /// An elapsed time of one 1/60 s tick, as the stub loop's; the total time stays zero.
        /// </summary>
        public static readonly GameTime Step = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60));

        public AvatarGame Game { get; private set; }
        public string Output { get; private set; }

        public GameFixture()
        {
            this.Game = new AvatarGame();
            this.Output = Run(this.Game, Example);
        }

        /// <summary>Runs a game as Program.Main does, with the script as standard input, and returns its standard output.</summary>
        public static string Run(AvatarGame game, string script)
        {
            TextReader input = Console.In;
            // A new Console.In makes the stub pad start a reader on it and drop input queued from
            // an earlier script.
            Console.SetIn(new StringReader(script));
            try
            {
                return StandardOutput(game.Run);
            }
            finally
            {
                Console.SetIn(input);
            }
        }

        /// <summary>What the action writes to standard output.</summary>
        public static string StandardOutput(Action action)
        {
            TextWriter output = Console.Out;
            StringWriter written = new StringWriter();
            Console.SetOut(written);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
            }
            return written.ToString();
        }

        /// <summary>Opens a level as New Game or Next Level does, and plays it on from its tutorial pause.</summary>
        public BoomScreen Level(int level)
        {
            GameData.CurrentPlayer.CurrentLevel = level;
            BoomScreen screen = new BoomScreen(this.Game, BoomScreen.State.Normal);
            screen.CurrentState = BoomScreen.State.Normal;
            return screen;
        }

        /// <summary>Holds the buttons for some updates, as the game's loop does: the pad's event, then the screen's update.</summary>
        public static void Hold(BoomScreen screen, int updates, params Buttons[] buttons)
        {
            GamePadState pad = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons);
            for (int i = 0; i < updates; i++)
            {
                screen.OnGamepadStateChange(pad, PlayerIndex.One, true);
                screen.Update(Step);
            }
        }

        /// <summary>The screen line of the screen's next frame.</summary>
        public string Frame(BoomScreen screen)
        {
            string written = StandardOutput(() =>
            {
                // an empty frame first, so that the screen's frame differs from the last line written
                this.Game.GraphicsDevice.Present();
                // The first call writes and clears anything noted before; this one leaves an empty
                // line as the last written.
                this.Game.GraphicsDevice.Present();
                screen.Draw();
                this.Game.GraphicsDevice.Present();
            });
            // TrimEnd drops the final newline, so [^1] is the last line written, free of any
            // carriage return.
            return written.TrimEnd().Split('\n')[^1];
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
