/*
 * Declares the GestureTypes enum, which has no members.
 */
namespace GameLib.Input
{
    public enum GestureTypes
    {
    }
}
