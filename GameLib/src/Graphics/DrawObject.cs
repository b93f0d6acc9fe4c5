/*
 * Abstract base for drawable objects, each holding the DrawData passed to its constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Graphics
{
    public abstract class DrawObject
    {
        DrawData data;

        public DrawObject(DrawData Data)
        {
            data = Data;
        }
    }
}
