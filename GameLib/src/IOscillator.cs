namespace GameLib
{
    /// <summary>
    /// Called when the oscillator's value turns at 1.
    /// </summary>
    public delegate void EventOne();

    /// <summary>
    /// Called when the oscillator's value turns at 0.
    /// </summary>
    public delegate void EventZero();

    /// <summary>
    /// The oscillator as the game's states see it through the game's services.
    /// </summary>
    public interface IOscillator
    {
        bool Paused { get; set; }
        EventOne BounceOne { get; set; }
        EventZero BounceZero { get; set; }
        float Sin();
        float Cos();
    }
}
