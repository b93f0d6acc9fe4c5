/*
 * Abstract base for one game state run by the state manager; the constructor fetches the
 * IGSManager service as owner, so the manager must be registered before any state is created.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.GameState
{
    public abstract class GameState 
    {
        protected Game Game;
        protected IGSManager owner;
        public abstract void Initialize();
        public abstract void Enter();
        public abstract void Exit();
        public abstract void LoadContent();
        public abstract void UnloadContent();
        public abstract void Update(GameTime time);
        public abstract void Draw(GameTime time);

        public GameState(Game game)
        {
            owner = (IGSManager)game.Services.GetService(typeof(IGSManager));
            Game = game;
        }
    }
}
