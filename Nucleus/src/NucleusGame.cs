using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.IO.IsolatedStorage;
using GameLib;
using GameLib.Benchmarks;
using GameLib.GameState;

namespace Nucleus
{
    public class NucleusGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont sanssfont,sanssbold;
        Texture2D pausedTexture;
        NucWInput NInput;
        IGSManager GSManager;
        FPS fps;

        public NucWInput nucInput { get { return NInput; } }
        public SpriteBatch spritebatch { get { return spriteBatch; } }
        public SpriteFont SansSFont { get { return sanssfont; } }
        public SpriteFont SansSBold { get { return sanssbold; } }
        public Texture2D PausedTexture { get { return pausedTexture; } set { pausedTexture = value; } }
        BlendState blendState = new BlendState();

        public NucleusGame()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // Frame rate is 30 fps by default for Windows Phone.
            TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 30);

            //Use the default screen resolution for the phone...
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 480;
            graphics.IsFullScreen = true;  


            // Disable the screen saver
            Microsoft.Xna.Framework.GamerServices.Guide.IsScreenSaverEnabled = false;

            // This later assignment overrides the full-screen setting above, so the game runs
            // windowed.
            graphics.IsFullScreen = false;

            IsMouseVisible = true;

            // Set Supported Orientation to landscape both (can be overridden
            // at individual states)
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            fps = new FPS(this);
            NInput = new NucWInput(this);

            // Registered as a component, so base.Update drives input each frame before any state
            // reads it.
            Components.Add(NInput);

            Oscillator oscillator = new Oscillator(this, 2f);
            Components.Add(oscillator);
            // The oscillator is exposed as a service so states can look up IOscillator without a
            // direct reference.
            Services.AddService(typeof(IOscillator), oscillator);

            GSManager = new GameStateManager(this);
            TitleState titlestate = new TitleState(this);
            GameplayState gameplaystate = new GameplayState(this);
            SettingsState settingsstate = new SettingsState(this);
            HelpState helpstate = new HelpState(this);
            GameOverState gameoverstate = new GameOverState(this);
            PauseState pausestate = new PauseState(this);
            // States are found later by these exact names; ChangeState and GetState must use the
            // same spelling.
            GSManager.AddState("TitleScreen", titlestate);
            GSManager.AddState("Gameplay", gameplaystate);
            GSManager.AddState("Settings", settingsstate);
            GSManager.AddState("Help", helpstate);
            GSManager.AddState("GameOver", gameoverstate);
            GSManager.AddState("Paused", pausestate);
            // Every state must be added before Initialize, and the manager must be initialized
            // before the first ChangeState.
            GSManager.Initialize();
            GSManager.ChangeState("TitleScreen");
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The fonts load before the states' content, so states can pick up SansSFont and
            // SansSBold in their own LoadContent.
            sanssfont = Content.Load<SpriteFont>("SegoeUI");
            sanssbold = Content.Load<SpriteFont>("SegoeUIBold");

            GSManager.LoadContent();
            LoadSuspendData();

            fps.LoadContent();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            GSManager.UnloadContent();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="time">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime time)
        {
            // Per-frame logic lives in the registered components and states, so this only forwards
            // to the base class.
            base.Update(time);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="time">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime time)
        {
            GraphicsDevice.Clear(Color.Black);
            
            base.Draw(time);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            SaveSuspendData();
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Writes the gameplay state to "suspend.dat", replacing any earlier file; the game resumes
        /// from this file later.
        /// </summary>
        void SaveSuspendData() {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            StreamWriter fs = new StreamWriter(new IsolatedStorageFileStream("suspend.dat", FileMode.Create, store));
            ((GameplayState)GSManager.GetState("Gameplay")).SaveState(fs);
            // Closing flushes the writer; if SaveState throws, the file stays open and may be
            // partly written.
            fs.Close();
        }

        /// <summary>
        /// Resumes a saved game only when "suspend.dat" exists; with no file, the current state
        /// stays unchanged.
        /// </summary>
        void LoadSuspendData() {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists("suspend.dat")) {
                // The switch comes before loading: entering gameplay clears paused, and loading
                // sets it again, so the restored game opens on the pause screen.
                GSManager.ChangeState("Gameplay");
                using (StreamReader fs = new StreamReader(new IsolatedStorageFileStream("suspend.dat",FileMode.Open,store)))
                    ((GameplayState)GSManager.GetState("Gameplay")).LoadState(fs);
            }
        }
    }
}
