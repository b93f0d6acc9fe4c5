/*
 * Keeps named game states in a dictionary and forwards the game loop to whichever state is
 * current. The constructor registers the manager as a component and as the IGSManager service that
 * GameState reads. States are added by name, then Initialize and LoadContent call those methods on
 * every stored state. ChangeState runs Exit on the old state and Enter on the new one, and Update
 * and Draw do nothing until a first ChangeState picks a state.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLib.GameState
{
    public class GameStateManager : DrawableGameComponent,IGSManager
    {
        private Dictionary<string, GameState> GStates;
        private GameState currentState;
        private string statename;
        /// <summary>
        /// Null until the first ChangeState.
        /// </summary>
        string IGSManager.State { get { return statename; } }

        public GameStateManager(Game game)
            : base(game)
        {
            game.Components.Add(this);
            game.Services.AddService(typeof(IGSManager), this);

            GStates = new Dictionary<string, GameState>();
            currentState = null;
        }

        void IGSManager.Initialize()
        {

            foreach (KeyValuePair<string, GameState> kvp in GStates)
            {
                kvp.Value.Initialize();
            }

            base.Initialize();
        }

        void IGSManager.ChangeState(string nextState)
        {
            if (currentState != null)
                currentState.Exit();

            // An unknown name throws KeyNotFoundException here, after the old state's Exit has
            // already run.
            currentState = GStates[nextState];

            statename = nextState;
            currentState.Enter();
        }

        void IGSManager.AddState(string name, GameState state)
        {
            // Dictionary.Add throws on a duplicate name.
            GStates.Add(name, state);
        }

        GameState IGSManager.GetState()
        {
            return currentState;
        }

        GameState IGSManager.GetState(string name)
        {
            return GStates[name];
        }

        void IGSManager.LoadContent()
        {
            foreach (KeyValuePair<string, GameState> kvp in GStates)
            {
                kvp.Value.LoadContent();
            }
        }

        void IGSManager.UnloadContent()
        {
            foreach (KeyValuePair<string, GameState> kvp in GStates)
            {
                kvp.Value.UnloadContent();
            }

        }

        public override void Update(GameTime time)
        {
            if (currentState != null)
                currentState.Update(time);
        }

        public override void Draw(GameTime time)
        {
            if (currentState != null)
                currentState.Draw(time);
        }
    }
}
