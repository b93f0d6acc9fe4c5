// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the Xbox LIVE / phone guide), which
// MonoGame does not have. It holds only the screen-saver switch the game sets, as a plain value.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool IsScreenSaverEnabled { get; set; }
    }
}
