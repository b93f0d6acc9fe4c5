/*
 * Value type pairing a color with float angle and speed fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nucleus
{
    struct MenuOrb
    {
        public float minorAngle;
        public float minorSpeed;
        public Color color;
    }
}
