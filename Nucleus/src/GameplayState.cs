/*
 * Runs a round of play using the rings, the orb manager and the background. Update reads the
 * shared NucInput tap: a tap on the pause button sets the paused flag, and the scene keeps
 * updating that frame. The next Draw renders the frame into pauseTarget and publishes it as
 * NucleusGame.PausedTexture before switching to "Paused". The score text is rebuilt only through
 * UpdateScore. SaveState and LoadState hand the stream to OrbManager, and a load also arms a
 * pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib.GameState;

namespace Nucleus
{
    class GameplayState : GameState
    {
        private NucRings nucRings;
        private OrbManager OManager;
        private NucBackground BG;

        private SpriteFont HUDFont;
        private SpriteBatch spritebatch;
        private StringBuilder scoreString;
        private Rectangle PauseButton;
        private Texture2D PauseIcon;
        private bool paused;
        private bool righthanded;
        private RenderTarget2D pauseTarget;

        /// <summary>
        /// Holds the frame last drawn while the paused flag was set.
        /// </summary>
        public Texture2D PauseTexture { get { return this.pauseTarget; } }
        /// <summary>
        /// PauseButton reads this only in Initialize, but Draw reads it every frame to place the
        /// score.
        /// </summary>
        public bool RightHanded { set { this.righthanded = value; } }

        public GameplayState(Game game) : base(game)
        {
            righthanded = true;
            nucRings = new NucRings(game);
            OManager = new OrbManager(this.Game, nucRings);
            scoreString = new StringBuilder("Score: 0", 32);
            // Sized to the back buffer so that the captured frame can later be drawn back 1:1 over
            // its own bounds.
            pauseTarget = new RenderTarget2D(Game.GraphicsDevice, Game.GraphicsDevice.PresentationParameters.BackBufferWidth, Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
        }

        public override void Initialize()
        {
            nucRings.Initialize();
            OManager.Initialize();
            UpdateScore();

            // BG stays null until LoadContent creates it, so an Initialize before LoadContent
            // skips it.
            if (BG != null)
            {
                BG.Initialize();
            }

            // With a width of 64, the left-handed button at x = 686 ends at 750; the right-handed
            // one sits at (50, 50).
            if (righthanded)
            {
                this.PauseButton.X = 50;
                this.PauseButton.Y = 50;
                this.PauseButton.Width = 64;
                this.PauseButton.Height = 64;
            }
            else
            {
                this.PauseButton.X = 686;
                this.PauseButton.Y = 50;
                this.PauseButton.Width = 64;
                this.PauseButton.Height = 64;
            }
        }

        public override void LoadContent()
        {
            HUDFont = Game.Content.Load<SpriteFont>("SegoeUI");
            spritebatch = ((NucleusGame)this.Game).spritebatch;

            PauseIcon = Game.Content.Load<Texture2D>("PauseButton");

            BG = new NucBackground(Game);
            BG.Initialize();

            OManager.LoadContent();
            nucRings.LoadContent();
        }

        public override void UnloadContent()
        {
        }

        public override void Enter()
        {
            this.paused = false;
        }

        public override void Exit()
        {
        }

        public override void Update(GameTime time)
        {
            // Only a tap inside the pause button is consumed; any other tap leaves tapWaiting set
            // for whoever reads it next.
            if (((NucleusGame)(this.Game)).nucInput.tapWaiting == true)
            {
                if (PauseButton.Contains(((NucleusGame)(this.Game)).nucInput.tapPoint.X, ((NucleusGame)(this.Game)).nucInput.tapPoint.Y))
                {
                    this.paused = true;
                    ((NucleusGame)(this.Game)).nucInput.tapWaiting = false;
                }
            }
            nucRings.Update(time);
            OManager.Update(time);
            BG.Update(time);
        }

        public override void Draw(GameTime time)
        {
            // While pausing, this whole frame goes into pauseTarget instead of the back buffer.
            if (this.paused == true)
            {
                this.Game.GraphicsDevice.SetRenderTarget(this.pauseTarget);
                this.Game.GraphicsDevice.Clear(Color.Black);
            }

            BG.Draw(time);
            nucRings.Draw(time);
            OManager.Draw(time);

            Vector2 scorePosition = new Vector2(10, 10);
            if (this.righthanded)
                scorePosition.X = (790 - (HUDFont.MeasureString(scoreString).X * 0.15f));

            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            // Leaves the pause icon out of the captured frame, so the pause screen does not show
            // it.
            if (!paused)
            {
                spritebatch.Draw(PauseIcon, PauseButton, Color.White);
            }
            spritebatch.DrawString(HUDFont, scoreString, scorePosition, Color.White, 0, new Vector2(0, 0), 0.15f, SpriteEffects.None, 0);
            spritebatch.End();

            if (this.paused == true)
            {
                // Publishes the texture before ChangeState because PauseState.Enter reads
                // PausedTexture. The captured image is then drawn to the restored back buffer so
                // this frame is not blank.
                this.Game.GraphicsDevice.SetRenderTarget(null);
                ((NucleusGame)Game).PausedTexture = this.pauseTarget;
                this.owner.ChangeState("Paused");
                this.Game.GraphicsDevice.Clear(Color.Black);
                this.spritebatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                this.spritebatch.Draw(this.pauseTarget, this.pauseTarget.Bounds, Color.White);
                this.spritebatch.End();
            }
        }

        public void UpdateScore()
        {
            // Keeps the seven-character "Score: " prefix seeded in the constructor and replaces
            // the rest. For example, "Score: 42" has length 9, so 2 characters are removed from
            // index 7.
            this.scoreString.Remove(7, scoreString.Length - 7);
            this.scoreString.Append(OManager.Score);
        }

        public void SaveState(StreamWriter file)
        {
            OManager.SaveState(file);
        }

        public void LoadState(StreamReader file)
        {
            this.OManager.LoadState(file);
            UpdateScore();
            // The next Draw then captures a frame and switches to "Paused", so a restored game
            // resumes paused.
            this.paused = true;
        }
    }
}
