/*
 * Value type pairing a color with an integer point and a flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nucleus
{
    struct ColorSource
    {
        public Point location;
        public Color color;
        public bool sin;
    }
}
