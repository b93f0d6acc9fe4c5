/*
 * Builds a TitleScreen from loaded textures and a font, and subscribes handlers that switch state
 * by name. Update passes the tap point only while a tap is pending, then clears the tap every
 * frame. Enter re-initialises the title screen once it exists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLib.GameState;

namespace Nucleus
{
    /// <summary>
    /// The title screen; a tap on Start, Settings or Help switches to that state.
    /// </summary>
    class TitleState : GameState
    {
        private TitleScreen TitleScreen;

        public TitleState(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
        }

        public override void LoadContent()
        {
            TitleScreen = new TitleScreen(
                this.Game.Content.Load<Texture2D>("orb"),
                this.Game.Content.Load<Texture2D>("StartButton"),
                this.Game.Content.Load<Texture2D>("SettingsButton"),
                this.Game.Content.Load<Texture2D>("HelpButton"),
                this.Game.Content.Load<SpriteFont>("SegoeUI")
                );

            // Handlers are attached in LoadContent, so the title screen has no listeners before
            // content is loaded.
            this.TitleScreen.OnStart += OnTitleStart;
            this.TitleScreen.OnSettings += OnTitleSettings;
            this.TitleScreen.OnHelp += OnTitleHelp;
            TitleScreen.Initialize();
        }

        public override void UnloadContent()
        {
        }

        public override void Enter()
        {
            // TitleScreen is null until LoadContent runs.
            if (this.TitleScreen != null)
                this.TitleScreen.Initialize();
        }

        public override void Exit()
        {
        }

        public override void Update(GameTime time)
        {
            if (((NucleusGame)(this.Game)).nucInput.tapWaiting == true)
            {
                TitleScreen.Update(time, ((NucleusGame)(this.Game)).nucInput.tapPoint);
            }
            else
            {
                TitleScreen.Update(time);
            }
            ((NucleusGame)this.Game).nucInput.tapWaiting = false;
        }

        public override void Draw(GameTime time)
        {
            TitleScreen.Draw(time, ((NucleusGame)this.Game).spritebatch);
        }

        void OnTitleStart()
        {
            // These names must match the state names NucInput switches on.
            this.owner.ChangeState("Gameplay");
        }

        void OnTitleSettings()
        {
            this.owner.ChangeState("Settings");
        }

        void OnTitleHelp()
        {
            this.owner.ChangeState("Help");
        }
    }
}
