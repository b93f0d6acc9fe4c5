/*
 * Draw data holding a draw pass and a texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.Graphics
{
    public class SpriteData : DrawData
    {
        DrawPass pass;
        Texture2D texture;
    }
}
