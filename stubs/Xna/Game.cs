// Stand-in for XNA Game Studio 3.1 and the Xbox 360: the game loop. Run() reads the pads, updates
// and draws at a fixed 1/60 s step, paced in real time, until Exit() or the end of pad input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
    }

    public class GameComponent
    {
        public GameComponent(Game game) { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class GameComponentCollection : List<GameComponent> { }

    public class GraphicsDeviceManager
    {
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }

        public GraphicsDeviceManager(Game game)
        {
            game.GraphicsDevice = new GraphicsDevice();
        }

        public void ApplyChanges() { }
    }

    public class Game : IDisposable
    {
        static readonly TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        bool exiting;

        public ContentManager Content { get; private set; }
        public GraphicsDevice GraphicsDevice { get; internal set; }
        public GameComponentCollection Components { get; private set; }
        /// <summary>When false, frames follow each other without waiting for real time.</summary>
        public bool IsFixedTimeStep { get; set; }

        public Game()
        {
            Content = new ContentManager();
            Components = new GameComponentCollection();
            IsFixedTimeStep = true;
        }

        public void Run()
        {
            PadInput input = GamePad.Open(Console.In);
            Initialize();
            // ElapsedGameTime stays at 1/60 s even when IsFixedTimeStep is false, while XNA then
            // reports the real time between frames. This loop also never runs extra updates
            // without drawing to catch up, as XNA's fixed step does when it falls behind.
            GameTime time = new GameTime { ElapsedGameTime = step };
            Stopwatch clock = Stopwatch.StartNew();
            while (!exiting)
            {
                if (!input.NextFrame(!IsFixedTimeStep))
                    Exit();
                else
                {
                    Update(time);
                    if (!exiting)
                    {
                        Draw(time);
                        GraphicsDevice.EndFrame();
                    }
                    time.TotalGameTime += step;
                }
                TimeSpan wait = time.TotalGameTime - clock.Elapsed;
                if (IsFixedTimeStep && wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
            OnExiting(this, EventArgs.Empty);
            UnloadContent();
        }

        public void Exit() { exiting = true; }

        protected virtual void Initialize() { LoadContent(); }
        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
                component.Update(gameTime);
        }
        protected virtual void Draw(GameTime gameTime) { }
        protected virtual void OnExiting(object sender, EventArgs args) { }

        public void Dispose() { }
    }
}
