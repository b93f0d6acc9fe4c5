/*
 * Static helper class with one method that takes an error message.
 */
namespace GameLib
{
    public class Utilities
    {
        public static void ThrowFatalError(string text)
        {
        }
    }
}
