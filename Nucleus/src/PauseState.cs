/*
 * Shows the captured gameplay frame dimmed, a double-size pause icon centred on (400, 240) and a
 * start button in the corner chosen by handedness. Enter takes NucleusGame.PausedTexture, pauses
 * the oscillator service and enables the screen saver, and Exit undoes both settings. A tap on the
 * start button switches back to "Gameplay" and clears the pending tap.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using GameLib;
using GameLib.GameState;

namespace Nucleus
{
    class PauseState : GameState
    {
        private Texture2D Screen;
        private Texture2D PauseIcon;
        private Texture2D StartIcon;
        private Rectangle StartButton;
        private bool righthanded;

        /// <summary>
        /// Applies only at the next Initialize, where StartButton is placed.
        /// </summary>
        public bool RightHanded { set { this.righthanded = value; } }
        /// <summary>
        /// Enter overwrites Screen with PausedTexture, so a value set here before Enter is
        /// replaced.
        /// </summary>
        public Texture2D SourceScreen { set { this.Screen = value; } }

        public PauseState(Game game) : base(game)
        {
            this.righthanded = true;
        }

        public override void Initialize()
        {
            // Uses the same rectangles as GameplayState's pause button, so Start appears where the
            // pause icon was.
            if (this.righthanded)
            {
                this.StartButton.X = 50;
                this.StartButton.Y = 50;
                this.StartButton.Width = 64;
                this.StartButton.Height = 64;
            }
            else
            {
                this.StartButton.X = 686;
                this.StartButton.Y = 50;
                this.StartButton.Width = 64;
                this.StartButton.Height = 64;
            }
        }

        public override void LoadContent()
        {
            PauseIcon = Game.Content.Load<Texture2D>("PauseButton");
            StartIcon = Game.Content.Load<Texture2D>("StartButton");
        }

        public override void UnloadContent()
        {
        }

        public override void Enter()
        {
            // GameplayState.Draw stores this texture just before it calls ChangeState("Paused").
            this.Screen = ((NucleusGame)(this.Game)).PausedTexture;
            ((IOscillator)Game.Services.GetService(typeof(IOscillator))).Paused = true;
            // Lets the screen saver run while paused; Exit turns it off again.
            Guide.IsScreenSaverEnabled = true;
        }

        public override void Exit()
        {
            ((IOscillator)Game.Services.GetService(typeof(IOscillator))).Paused = false;
            Guide.IsScreenSaverEnabled = false;
        }

        public override void Update(GameTime time)
        {
            if (((NucleusGame)(this.Game)).nucInput.tapWaiting == true)
            {
                // Taps outside the start button stay pending.
                if (StartButton.Contains(((NucleusGame)(this.Game)).nucInput.tapPoint.X, ((NucleusGame)(this.Game)).nucInput.tapPoint.Y))
                {
                    this.owner.ChangeState("Gameplay");
                    ((NucleusGame)(this.Game)).nucInput.tapWaiting = false;
                }
            }
        }

        public override void Draw(GameTime time)
        {
            ((NucleusGame)(this.Game)).spritebatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            // With no captured frame, only the icons are drawn.
            if(this.Screen != null)
                ((NucleusGame)(this.Game)).spritebatch.Draw(this.Screen, this.Screen.Bounds, new Color(128, 128, 128));
            ((NucleusGame)(this.Game)).spritebatch.Draw(PauseIcon, new Vector2(400, 240), null, Color.White, 0, 
                new Vector2(PauseIcon.Width/2,PauseIcon.Height/2), 2, SpriteEffects.None, 0);
            ((NucleusGame)(this.Game)).spritebatch.Draw(StartIcon, StartButton, Color.White);
            ((NucleusGame)(this.Game)).spritebatch.End();
        }
    }
}
