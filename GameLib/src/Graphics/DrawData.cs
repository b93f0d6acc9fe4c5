/*
 * Empty abstract base for the data a drawable object holds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace GameLib.Graphics
{
    public abstract class DrawData
    {
        protected DrawData()
        {

        }
    }
}
