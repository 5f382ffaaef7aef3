// Stand-in for the XNA Framework 3.1 application model (Game, GameComponent, GameTime,
// GraphicsDeviceManager) and for the Xbox's Thread.SetProcessorAffinity. Run() updates and draws
// 60 times a second in real time until Exit(); each drawn frame is presented as a line of text.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }

        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            this.TotalGameTime = totalGameTime;
            this.ElapsedGameTime = elapsedGameTime;
        }
    }

    public class GameWindow
    {
        public string Title { get; set; }
    }

    public class GameComponent
    {
        public Game Game { get; private set; }

        public GameComponent(Game game)
        {
            this.Game = game;
        }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class GameComponentCollection : Collection<GameComponent> { }

    public class GraphicsDeviceManager
    {
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public ShaderProfile MinimumVertexShaderProfile { get; set; }
        public ShaderProfile MinimumPixelShaderProfile { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        public GraphicsDeviceManager(Game game)
        {
            // The device exists as soon as the manager is built and is handed to the game right
            // away, unlike XNA, where GraphicsDevice stays null until Run creates the device.
            this.GraphicsDevice = new GraphicsDevice();
            game.GraphicsDevice = this.GraphicsDevice;
        }

        /// <summary>Nothing is rendered, so the device has no mode to change.</summary>
        public void ApplyChanges() { }
    }

    public class Game : IDisposable
    {
        private static readonly TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        private bool exiting;
        private TimeSpan totalGameTime;

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; private set; }
        public GameWindow Window { get; private set; }
        public GraphicsDevice GraphicsDevice { get; internal set; }

        public Game()
        {
            this.Components = new GameComponentCollection();
            this.Content = new ContentManager(this);
            this.Window = new GameWindow();
        }

        public void Run()
        {
            this.Initialize();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan next = clock.Elapsed;
            while (!this.exiting)
            {
                this.Tick();
                // one update every step, without catching up on updates that came late
                next += step;
                TimeSpan wait = next - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                else
                    next = clock.Elapsed;
            }
            this.UnloadContent();
        }

        private void Tick()
        {
            // The scripted pad advances here, once per tick, so every GetState call made during
            // one Update sees the same state.
            GamePad.NextUpdate();
            this.totalGameTime += step;
            GameTime gameTime = new GameTime(this.totalGameTime, step);
            this.Update(gameTime);
            this.Draw(gameTime);
            this.GraphicsDevice.Present();
        }

        public void Exit()
        {
            this.exiting = true;
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in this.Components)
                component.Initialize();
            this.LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            // Every component is updated in list order, unlike XNA, which skips disabled
            // components and orders the rest by UpdateOrder.
            foreach (GameComponent component in this.Components)
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose()
        {
            this.Content.Unload();
        }
    }

    public static class ThreadExtensions
    {
        /// <summary>Xbox 360 only: chooses the hardware thread; nothing to do here.</summary>
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads) { }
    }
}
