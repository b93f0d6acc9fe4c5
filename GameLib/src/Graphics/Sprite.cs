/*
 * Drawable object that hands its DrawData straight to the base.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Graphics
{
    public class Sprite : DrawObject
    {
        public Sprite(DrawData Data) : base(Data)
        {

        }
    }
}
