/*
 * Value types for an orb: a lifecycle state enum, plus the orb's position, target points, color
 * and timing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nucleus
{
    enum nucOrbState
    {
        /// <summary>
        /// Zero value, so a default-initialized nucOrb starts in the Dead state.
        /// </summary>
        Dead = 0,
        Free,
        Stable,
        Unstable,
        Moving,
        Destroying
    }

    struct nucOrb
    {
        public Vector2 position;
        public int speed;
        public Point anchor;
        public Point moveTo;
        public Color color;
        public nucOrbState state;
        public float AnimateTime;
        public bool elimChecked;
    }
}
