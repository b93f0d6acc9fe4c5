/*
 * Declares the DrawPass enum, which has no members.
 */
namespace GameLib.Graphics
{
    public enum DrawPass
    {
    }
}
