// Stand-in for XNA Game Studio 3.1: the game loop, components and graphics device manager (headless), see README.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

[assembly: InternalsVisibleTo("tests")]

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameTime
    {
        public GameTime() { }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
            IsRunningSlowly = isRunningSlowly;
        }

        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalRealTime { get; internal set; }
        public bool IsRunningSlowly { get; internal set; }
    }

    public class GameWindow
    {
        public string Title { get; set; } = "";
    }

    public class GameComponentCollection : Collection<IGameComponent>
    {
        internal event Action<IGameComponent> ComponentAdded;

        protected override void InsertItem(int index, IGameComponent item)
        {
            if (item != null && IndexOf(item) != -1)
                throw new ArgumentException("Cannot add the same component multiple times");
            base.InsertItem(index, item);
            if (item != null && ComponentAdded != null)
                ComponentAdded(item);
        }
    }

    public class GameComponent : IGameComponent, IDisposable
    {
        internal bool initialized;

        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; } = true;
        public int UpdateOrder { get; set; }

        public virtual void Initialize()
        {
            initialized = true;
        }

        public virtual void Update(GameTime gameTime) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Game != null)
                Game.Components.Remove(this);
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        bool contentLoaded;

        public DrawableGameComponent(Game game) : base(game) { }

        public bool Visible { get; set; } = true;
        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice => Game.GraphicsDevice;

        public override void Initialize()
        {
            base.Initialize();
            if (!contentLoaded)
            {
                contentLoaded = true;
                LoadContent();
            }
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && contentLoaded)
            {
                contentLoaded = false;
                UnloadContent();
            }
            base.Dispose(disposing);
        }
    }

    public class GraphicsDeviceManager : IDisposable
    {
        public GraphicsDeviceManager(Game game)
        {
            // A second manager for the same game shares the device of the first.
            GraphicsDevice = game.graphics?.GraphicsDevice ?? new GraphicsDevice();
            game.graphics = this;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;
        public bool IsFullScreen { get; set; }

        // Headless: there is no back buffer to resize.
        public void ApplyChanges() { }

        /// <summary>
        /// Does nothing here, whereas XNA's GraphicsDeviceManager disposes its device.
        /// </summary>
        public void Dispose() { }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager graphics;
        readonly HashSet<IGameComponent> initializedComponents = new HashSet<IGameComponent>(ReferenceEqualityComparer.Instance);
        readonly Stopwatch clock = new Stopwatch();
        TimeSpan lastTick, totalGame;
        bool inRun, exitRequested, exitingRaised, suppressDraw;

        public Game()
        {
            Components = new GameComponentCollection();
            Components.ComponentAdded += c =>
            {
                if (inRun)
                    InitializeComponent(c);
            };
            Content = new ContentManager(null) { game = this };
        }

        public event EventHandler Exiting;

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; set; }
        public GameWindow Window { get; } = new GameWindow();
        public GraphicsDevice GraphicsDevice => graphics?.GraphicsDevice;
        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        public bool IsFixedTimeStep { get; set; } = true;
        public bool IsMouseVisible { get; set; }

        void InitializeComponent(IGameComponent c)
        {
            if (c is GameComponent gc && gc.initialized || !initializedComponents.Add(c))
                return;
            c.Initialize();
        }

        protected virtual void Initialize()
        {
            foreach (IGameComponent c in Components.ToArray())
                if (c != null)
                    InitializeComponent(c);
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent c in Components.OfType<GameComponent>().OrderBy(c => c.UpdateOrder).ToArray())
                if (c.Enabled)
                    c.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent c in Components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToArray())
                if (c.Visible)
                    c.Draw(gameTime);
        }

        protected virtual bool BeginDraw()
        {
            return true;
        }

        protected virtual void EndDraw()
        {
            // No frame is presented here: EndDraw only closes the SpriteBatch frame, where XNA's
            // EndDraw presents the back buffer.
            SpriteBatch.EndFrame();
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
            Exiting?.Invoke(sender, args);
        }

        public void SuppressDraw()
        {
            suppressDraw = true;
        }

        public void Exit()
        {
            exitRequested = true;
            if (exitingRaised)
                return;
            exitingRaised = true;
            OnExiting(this, EventArgs.Empty);
        }

        // Test hooks: Initialize (components, then LoadContent) without entering the loop, so tests can Tick;
        // and whether Exit was called.
        internal void StartForTests()
        {
            Start();
        }

        internal bool ExitRequested => exitRequested;

        void Start()
        {
            Initialize();
            inRun = true;
            clock.Restart();
            lastTick = TimeSpan.Zero;
            totalGame = TimeSpan.Zero;
        }

        public void Run()
        {
            Start();
            try
            {
                TimeSpan next = clock.Elapsed;
                while (!exitRequested)
                {
                    next += TargetElapsedTime;
                    Tick();
                    // Each pass runs one Update and one Draw; XNA's fixed-step loop runs several
                    // Updates to catch up when behind, while this loop only drops its schedule
                    // once it is more than 500 ms late.
                    TimeSpan wait = next - clock.Elapsed;
                    if (wait > TimeSpan.Zero)
                        Thread.Sleep(wait);
                    else if (-wait > TimeSpan.FromMilliseconds(500))
                        next = clock.Elapsed;
                }
                UnloadContent();
            }
            finally
            {
                inRun = false;
            }
        }

        public void Tick()
        {
            TimeSpan now = clock.Elapsed;
            TimeSpan real = now - lastTick;
            lastTick = now;
            TimeSpan elapsed = IsFixedTimeStep ? TargetElapsedTime : real;
            totalGame += elapsed;
            GameTime time = new GameTime(now, real, totalGame, elapsed, IsFixedTimeStep && real.Ticks > TargetElapsedTime.Ticks * 2);
            Update(time);
            if (suppressDraw)
                suppressDraw = false;
            else if (BeginDraw())
            {
                Draw(time);
                EndDraw();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            foreach (IDisposable c in Components.OfType<IDisposable>().ToArray())
                c.Dispose();
            Content?.Dispose();
        }
    }
}

namespace System.Threading
{
    public static class XboxThreadExtensions
    {
        // Xbox 360 .NET Compact Framework only: pins a thread to a hardware thread. Nothing to do here.
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads) { }
    }
}
