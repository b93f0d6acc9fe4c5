namespace GameLib
{
    /// <summary>
    /// How the keyed curves find a value between two keys.
    /// </summary>
    public enum KeySmoothingMode
    {
        None,
        Linear
    }
}
