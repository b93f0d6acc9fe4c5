/*
 * Measures the frame rate by counting Draw calls and shows it as text, either drawn at the
 * top-left of the screen with a sprite font or written to the window title. The constructor adds
 * the component to the game and sets the game's vsync and timestep. LoadContent has to run before
 * the first Draw so that the batch and font exist, and each Draw both counts a frame and renders
 * the current text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Benchmarks
{
    public sealed class FPS : DrawableGameComponent
    {
        private float fps;
        private float timeDelta;
        private int frames;
        private float updateInterval = 2;
        private bool useWinTitle = false;
        SpriteBatch spritebatch;
        SpriteFont font;
        StringBuilder FPSstring;


        /// <summary>
        /// Turns off vsync and the fixed timestep so frames are not capped, and keeps the game's
        /// current target time.
        /// </summary>
        public FPS(Game game) : this(game, false, false, game.TargetElapsedTime) { }
        public FPS(Game game,bool vertSync,bool fixedTimestep,TimeSpan targetElapsedTime) : base(game)
        {
            Game.Components.Add(this);
            GraphicsDeviceManager grDeMan = (GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager));
            grDeMan.SynchronizeWithVerticalRetrace = vertSync;
            Game.TargetElapsedTime = targetElapsedTime;
            Game.IsFixedTimeStep = fixedTimestep;
            FPSstring = new StringBuilder("FPS: 0.0", 32);

        }
        public override void Initialize()
        {
            base.Initialize();
        }
        public void LoadContent()
        {
            spritebatch = new SpriteBatch(Game.GraphicsDevice);
            font = Game.Content.Load<SpriteFont>("FPS");
            base.LoadContent();
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        public override void Draw(GameTime time)
        {
            frames++;
            timeDelta += (float)time.ElapsedGameTime.TotalSeconds;
            if (timeDelta > updateInterval)
            {
                // Averages over the whole window: 120 frames in 2.01 seconds gives about 59.7.
                fps = frames / timeDelta;
                // Keeps only the first four characters, "FPS:", and appends the new number in
                // place of the rest.
                FPSstring.Remove(4, FPSstring.Length - 4);
                FPSstring.Append(fps);
                frames = 0;
                // Subtracting the interval, rather than zeroing, carries the time past two seconds
                // into the next window.
                timeDelta -= updateInterval;
            }
            if (useWinTitle)
            {
                Game.Window.Title = FPSstring.ToString();
            }
            else
            {
                spritebatch.Begin();
                spritebatch.DrawString(font, FPSstring, new Vector2(10, 10), Color.White, 0f, new Vector2(0, 0), 1f, SpriteEffects.None, 1f);
                spritebatch.End();
            }
            base.Draw(time);
        }

    }
}
