/*
 * Shows a "GAME OVER" banner at half scale, centred on the point (400, 240). It shares the game's
 * SpriteBatch. On Enter it re-initialises the "Gameplay" state, so the next game starts from a
 * fresh board.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib;
using GameLib.GameState;

namespace Nucleus
{
    class GameOverState : GameState
    {
        private SpriteFont font;
        private SpriteBatch spritebatch;
        private Vector2 textbox;

        public GameOverState(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
        }

        public override void LoadContent()
        {
            spritebatch = ((NucleusGame)(this.Game)).spritebatch;

            font = Game.Content.Load<SpriteFont>("SegoeUI");
            textbox = font.MeasureString("GAME OVER");

            // MeasureString gives the full-size text, so a quarter of it is half the drawn (0.5
            // scale) size. For example, a measured width of 200 is drawn 100 wide, and X = 400 -
            // 50 = 350 centres it.
            textbox.X = 400 - (int)(textbox.X / 4);
            textbox.Y = 240 - (int)(textbox.Y / 4);
        }

        public override void UnloadContent()
        {
        }

        public override void Enter()
        {
            // Resets the gameplay state here, while it is inactive, so that coming back from the
            // title screen starts a new game.
            this.owner.GetState("Gameplay").Initialize();
        }

        public override void Exit()
        {
        }

        public override void Update(GameTime time)
        {
        }

        public override void Draw(GameTime time)
        {
            spritebatch.Begin();
            spritebatch.DrawString(font, "GAME OVER", textbox, Color.White, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0);
            spritebatch.End();
        }
    }
}
