/*
 * A 2D camera contract: read-only view, projection and draw matrices; settable size, scale and
 * position; write-only Y flip.
 */
using Microsoft.Xna.Framework;

namespace GameLib.Camera
{
    public interface ICamera2D
    {
        Matrix View { get; }
        Matrix Projection { get; }
        Matrix DrawTransform { get; }
        Vector2 Size { get; set; }
        float Scale { get; set; }
        Vector2 Position { get; set; }
        bool FlipY { set; }
    }
}
