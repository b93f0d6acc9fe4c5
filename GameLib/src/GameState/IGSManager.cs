namespace GameLib.GameState
{
    /// <summary>
    /// The game state manager as the states and the game see it through the game's services.
    /// </summary>
    public interface IGSManager
    {
        string State { get; }
        void Initialize();
        void ChangeState(string nextState);
        void AddState(string name, GameState state);
        GameState GetState();
        GameState GetState(string name);
        void LoadContent();
        void UnloadContent();
    }
}
