/*
 * Reads input once per update and branches on the state name reported by the IGSManager service.
 * The gamepad Back button moves between states, and tap gestures are stored in TapPoint and
 * TapWaiting for the game states to read and clear. In "Gameplay" it also turns a drag around
 * (400, 240) into the signed angle RotDelta. Initialize must run before Update, since it fetches
 * the manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using GameLib;
using GameLib.GameState;

namespace Nucleus
{
    public class NucInput : GameComponent
    {
        // GameState Manager
        private IGSManager GSM;

        // input members
        private TouchCollection touches;
        private GestureSample gesture;
        /// <summary>
        /// Signed angle in radians of the latest drag around (400, 240); each gameplay update
        /// resets it to 0 first.
        /// </summary>
        public float RotDelta;
        private int numTouches;
        private Point TapPoint;
        /// <summary>
        /// Nothing in this class ever sets it false, so a tap stays pending until a consuming state
        /// clears it through tapWaiting.
        /// </summary>
        private bool TapWaiting;

        public NucInput(Game game)
            : base(game)
        {
        }

        public float rotDelta { get { return this.RotDelta; } }
        public Point tapPoint { get { return this.TapPoint; } }
        public bool tapWaiting { get { return this.TapWaiting; } set { this.TapWaiting = value; } }

        public override void Initialize()
        {
            numTouches = TouchPanel.GetCapabilities().MaximumTouchCount;
            // Only taps are enabled, so the gesture loops handle only GestureType.Tap.
            TouchPanel.EnabledGestures = GestureType.Tap;

            // get game state manager
            GSM = (IGSManager)Game.Services.GetService(typeof(IGSManager));

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // States are matched by name string; any name not listed falls through to default and
            // reads no input.
            switch (GSM.State)
            {
                case "Gameplay":
                    // read the gaming controller
                    GamePadState GPstate = GamePad.GetState(PlayerIndex.One);
                    GamePadButtons GPbuttons = GPstate.Buttons;

                    // Back leaves for the title screen, yet GameplayInput still runs in this same
                    // update.
                    if (GPbuttons.Back == ButtonState.Pressed)
                        GSM.ChangeState("TitleScreen");
                    GameplayInput();
                    break;
                case "TitleScreen":
                    GamePadState TSgamestate = GamePad.GetState(PlayerIndex.One);
                    GamePadButtons TSgamebuttons = TSgamestate.Buttons;

                    // On the title screen, Back exits the game.
                    if (TSgamebuttons.Back == ButtonState.Pressed)
                        Game.Exit();
                    TapInput();
                    break;
                case "Help":
                    // read the gaming controller
                    GamePadState Hstate = GamePad.GetState(PlayerIndex.One);
                    GamePadButtons Hbuttons = Hstate.Buttons;

                    if (Hbuttons.Back == ButtonState.Pressed)
                        GSM.ChangeState("TitleScreen");
                    break;
                case "Settings":
                    // read the gaming controller
                    GamePadState Sstate = GamePad.GetState(PlayerIndex.One);
                    GamePadButtons Sbuttons = Sstate.Buttons;

                    if (Sbuttons.Back == ButtonState.Pressed)
                        GSM.ChangeState("TitleScreen");
                    break;
                case "GameOver":
                    // Reads taps before the check so that a tap in this frame counts. A pending
                    // tap anywhere on screen returns to the title, and TapWaiting is left set
                    // here.
                    TapInput();
                    // read the gaming controller
                    GamePadState GOstate = GamePad.GetState(PlayerIndex.One);
                    GamePadButtons GObuttons = GOstate.Buttons;

                    if (GObuttons.Back == ButtonState.Pressed || TapWaiting)
                        GSM.ChangeState("TitleScreen");
                    break;
                case "Paused":
                    // Back while paused resumes gameplay, and pending taps are read afterwards.
                    if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                        GSM.ChangeState("Gameplay");
                    // if a touch input has been detected
                    TapInput();
                    break;
                default:
                    break;
            }

            base.Update(gameTime);
        }

        private void GameplayInput()
        {
            // read touch input
            touches = TouchPanel.GetState();

            // reset input values
            RotDelta = 0;

            // TapPoint is zeroed every gameplay frame while TapWaiting keeps its value.
            TapPoint.X = 0;
            TapPoint.Y = 0;

            // Drains every queued gesture; with several taps, the last one sets TapPoint.
            while (TouchPanel.IsGestureAvailable)
            {
                gesture = TouchPanel.ReadGesture();
                switch (gesture.GestureType)
                {
                    case GestureType.Tap:
                        this.TapPoint.X = (int)gesture.Position.X;
                        this.TapPoint.Y = (int)gesture.Position.Y;
                        this.TapWaiting = true;
                        break;
                }
            }

            // Only pressed or moved touches count. A touch that did not move sets RotDelta to 0
            // and the loop moves to the next touch.
            for (int i = 0; i < touches.Count; i++)
            {
                if (touches[i].State == TouchLocationState.Moved || touches[i].State == TouchLocationState.Pressed)
                {
                    TouchLocation prevTouch;
                    if (touches[i].TryGetPreviousLocation(out prevTouch))
                    {
                        if (touches[i].Position.X == prevTouch.Position.X && touches[i].Position.Y == prevTouch.Position.Y)
                        {
                            RotDelta = 0;
                            continue;
                        }

                        Vector2 prevVec = prevTouch.Position;
                        Vector2 currVec = touches[i].Position;

                        // Positions are made relative to (400, 240) and normalised, so the dot
                        // product below is the cosine of the angle swept.
                        prevVec.X -= 400;
                        prevVec.Y -= 240;
                        currVec.X -= 400;
                        currVec.Y -= 240;
                        currVec.Normalize();
                        prevVec.Normalize();

                        float dot = prevVec.X * currVec.X + prevVec.Y * currVec.Y;

                        // Clamping to [0, 1] keeps Acos in 0 to pi/2, so any sweep past a right
                        // angle reads as pi/2.
                        if (dot < 0)
                            dot = 0;
                        else if (dot > 1)
                            dot = 1;

                        RotDelta = (float)Math.Acos(dot);

                        // The sign of the 2D cross product gives the direction. For example, prev
                        // (1, 0) and curr (0, 1) give dot 0, so RotDelta is about 1.571, and cross
                        // = 1 keeps it positive; with screen y pointing down, that is a clockwise
                        // turn.
                        float cross = prevVec.X * currVec.Y - currVec.X * prevVec.Y;
                        if (cross < 0)
                        {
                            RotDelta *= -1;
                            // Stops at the first touch that yields a rotation, so one finger
                            // drives RotDelta.
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Input handling for GUI elements
        /// </summary>
        private void GUIInput()
        {
            // if a touch input has been detected
            while (TouchPanel.IsGestureAvailable)
            {
                gesture = TouchPanel.ReadGesture();
                switch (gesture.GestureType)
                {
                    case GestureType.Tap:
                        this.TapPoint.X = (int)gesture.Position.X;
                        this.TapPoint.Y = (int)gesture.Position.Y;
                        this.TapWaiting = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads pending tap gestures
        /// </summary>
        private void TapInput()
        {
            // Used by the title, game-over and pause cases; it reads taps without touching
            // RotDelta or resetting TapPoint.
            while (TouchPanel.IsGestureAvailable)
            {
                gesture = TouchPanel.ReadGesture();
                switch (gesture.GestureType)
                {
                    case GestureType.Tap:
                        this.TapPoint.X = (int)gesture.Position.X;
                        this.TapPoint.Y = (int)gesture.Position.Y;
                        this.TapWaiting = true;
                        break;
                }
            }
        }
    }
}
