using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GameLib.GameState;

namespace Nucleus
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class NucWInput : Microsoft.Xna.Framework.GameComponent
    {
        /// <summary>
        /// Resolved in Initialize, so Update must not run before Initialize.
        /// </summary>
        IGSManager GSM;
        MouseState lastMouse;
        MouseState currMouse;
        bool lastBack;

        public float rotDelta
        {
            get { return RotDelta; }
        }
        /// <summary>
        /// Public field and read-only property expose the same value; writers outside can still
        /// reset it through the field.
        /// </summary>
        public float RotDelta;

        public Point tapPoint
        {
            get { return TapPoint; }
        }
        private Point TapPoint;

        public bool tapWaiting
        {
            get { return TapWaiting; }
            set { TapWaiting = value; }
        }
        /// <summary>
        /// Set here when a tap is recorded and cleared here only on the game-over screen; elsewhere
        /// the consumer must set tapWaiting to false after handling the tap.
        /// </summary>
        private bool TapWaiting;

        public NucWInput(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Allows the game component to perform any initialization it needs to before starting
        /// to run.  This is where it can query for any required services and load content.
        /// </summary>
        public override void Initialize()
        {
            GSM = (IGSManager)(Game.Services.GetService(typeof(IGSManager)));
            // Read once before the first frame, so a game resumed straight into play does not turn
            // the rings by the pointer's whole x.
            lastMouse = Mouse.GetState();

            base.Initialize();
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // States not listed fall through with no input read, so lastMouse goes stale and a
            // button release from before the state change can register as a tap on return.
            switch (GSM.State)
            {
                case "Gameplay":
                    if(BackPressed())
                    {
                        GSM.ChangeState("TitleScreen");
                    }

                    GameplayInput();
                    break;

                case "GameOver":
                    // A tap read on this screen leaves it; one left over from play does not.
                    TapWaiting = false;
                    TapInput();
                    if(BackPressed() || TapWaiting)
                    {
                        TapWaiting = false;
                        GSM.ChangeState("TitleScreen");
                    }
                    break;

                case "TitleScreen":
                    if(BackPressed())
                    {
                        // On the title screen Back exits the game instead of changing state.
                        Game.Exit();
                    }

                    TapInput();
                    break;

                case "Help":
                    if(BackPressed())
                    {
                        GSM.ChangeState("TitleScreen");
                    }
                    break;

                case "Settings":
                    if(BackPressed())
                    {
                        GSM.ChangeState("TitleScreen");
                    }
                    break;

                case "Paused":
                    if(BackPressed())
                    {
                        GSM.ChangeState("Gameplay");
                    }

                    TapInput();
                    break;
            }

            base.Update(gameTime);
        }

        // True only on the frame Back or Escape goes down, so one press acts once.
        private bool BackPressed()
        {
            bool back = GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape);
            bool pressed = back && !lastBack;
            lastBack = back;
            return pressed;
        }

        // Input handler used during gameplay.
        // Tap input rotates the NucRings around the Nucleus,
        // which also moves the orbs around inside the nucleus.
        private void GameplayInput()
        {
            // Make sure no trailing rotation is active
            RotDelta = 0;

            // Clear the tap point before input is checked
            TapPoint.X = 0;
            TapPoint.Y = 0;

            // Get the state of the mouse, redo the current and last states
            currMouse = Mouse.GetState();
            // Apply rotation for the NucRings in NucleusGame.cs...
            RotDelta = (currMouse.X - lastMouse.X) * 0.01f;

            // Set tap point for later processing
            if (currMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                TapPoint.X = currMouse.X;
                TapPoint.Y = currMouse.Y;
                TapWaiting = true;
            }

            // Saved last so the next frame compares against this one; skipping it would repeat the
            // drag delta and the release every frame.
            lastMouse = currMouse;
        }

        // Input handler used during traversal of menus.
        // Apart from Android Back button behavior, only tap input
        // is necessary.
        private void GUIInput()
        {
            // Get the state of the mouse, redo the current and last states
            currMouse = Mouse.GetState();

            // Set tap point for later processing
            if (currMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                TapPoint.X = currMouse.X;
                TapPoint.Y = currMouse.Y;
                TapWaiting = true;
            }

            lastMouse = currMouse;
        }

        // Input handler used during menus with graphics and such other than buttons or similar.
        // Only tap input is required. Android behavior for the Back button should be handled in
        // the various states this can be called from.
        private void TapInput()
        {
            // Get the state of the mouse, redo the current and last states
            currMouse = Mouse.GetState();

            // Set tap point for later processing
            if (currMouse.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed)
            {
                TapPoint.X = currMouse.X;
                TapPoint.Y = currMouse.Y;
                TapWaiting = true;
            }

            lastMouse = currMouse;
        }
    }
}
