/*
 * One reusable score popup. Trigger restarts it, Update advances its timer until it dies, and Draw
 * renders it only while Active. Draw takes the caller's SpriteBatch, so it must be called between
 * that batch's Begin and End.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib;

namespace Nucleus
{
    class ScoreEffect
    {
        //---Score Effect
        /* Draws the score increase amount (such as "+2" or "+5") in a given color
         * at a given location. The text grows and gradually fades away over about
         * one second, after which the effect becomes dead. */
        public enum SEState
        {
            Active,
            Dead
        }

        private System.Text.StringBuilder scoreString;
        private Vector2 position;
        private Color color;
        /// <summary>
        /// The fade target is white with zero alpha.
        /// </summary>
        private Color endColor = new Color(255, 255, 255, 0);
        private SpriteFont font;
        public ScoreEffect.SEState State { get; set;}
        private float timer;

        // constructor
        public ScoreEffect(SpriteFont spritefont )
        {
            this.font = spritefont;
            this.State = ScoreEffect.SEState.Dead;
            scoreString = new StringBuilder();
        }

        public void Trigger(int score, Vector2 location, Color color)
        {
            // Reuses the StringBuilder. Append writes only the integer's digits, plus a minus sign
            // for negative values.
            this.scoreString.Remove(0, scoreString.Length);
            this.scoreString.Append(score);
            this.position = location;
            this.color = color;
            this.timer = 0;
            this.State = ScoreEffect.SEState.Active;
        }

        public void Update(GameTime time)
        {
            if (this.State == ScoreEffect.SEState.Active)
            {
                // The check comes before the increment, so the effect dies on the update after
                // timer passes 1. At 1/60 s per update, that is about the 62nd update.
                if (this.timer > 1)
                    this.State = ScoreEffect.SEState.Dead;
                this.timer += (float)time.ElapsedGameTime.TotalSeconds;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if(this.State == ScoreEffect.SEState.Active)
                spritebatch.DrawString(this.font, this.scoreString, this.position, Color.Lerp(this.color, endColor, timer), 0,
                    this.font.MeasureString(this.scoreString) / 2, 1 + timer, 0, 0);
        }
    }
}
