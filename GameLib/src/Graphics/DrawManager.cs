/*
 * Drawable component whose Initialize, Update and Draw only pass through to the base class; its
 * constructor does not add it to the game's components.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Graphics
{
    public class DrawManager : DrawableGameComponent
    {
        public DrawManager(Game game)
            : base(game)
        {
            

        }
        public override void Initialize()
        {

            base.Initialize();
        }
        public override void Update(GameTime gameTime)
        {
 	         base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            
            base.Draw(gameTime);
        }
    }
}
