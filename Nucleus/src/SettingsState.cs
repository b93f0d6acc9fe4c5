/*
 * Settings state with empty lifecycle overrides, so it neither updates nor draws anything. While
 * the manager is in "Settings", NucInput returns to the title screen on the gamepad Back button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib.GameState;

namespace Nucleus
{
    class SettingsState : GameState
    {
        public SettingsState(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
        }

        public override void LoadContent()
        {
        }

        public override void UnloadContent()
        {
        }

        public override void Enter()
        {
        }

        public override void Exit()
        {
        }

        public override void Update(GameTime time)
        {
        }

        public override void Draw(GameTime time)
        {
        }
    }
}
