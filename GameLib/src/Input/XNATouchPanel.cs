/*
 * Turns XNA's polled touch state into events and declares the touch data types the input code
 * shares. TouchManager listens to the panel's three events and fills TouchEventData.
 * GestureEventData and TouchSettings hold gesture fields and tuning values, and ITouchManager
 * exposes the gesture manager, the panel and the dictionary of live touches.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.Windows;

namespace GameLib.Input
{
    /// <summary>
    /// Reads XNA's TouchPanel once a frame and raises down, move or up for each touch location,
    /// with its id and screen position. Joins the game's components itself.
    /// </summary>
    public class XNATouchPanel : GameComponent
    {
        public class WMTouchEventArgs : EventArgs
        {
            public int Id;
            public int LocationX;
            public int LocationY;
        }

        public event EventHandler<WMTouchEventArgs> Touchdown;
        public event EventHandler<WMTouchEventArgs> TouchMove;
        public event EventHandler<WMTouchEventArgs> Touchup;

        public XNATouchPanel(TouchManager manager)
            : base(manager.Game)
        {
            Game.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            foreach (TouchLocation touch in Microsoft.Xna.Framework.Input.Touch.TouchPanel.GetState())
            {
                EventHandler<WMTouchEventArgs> handler = null;
                // Locations in any other state, such as Invalid, get no handler and are skipped.
                if (touch.State == TouchLocationState.Pressed)
                    handler = Touchdown;
                else if (touch.State == TouchLocationState.Moved)
                    handler = TouchMove;
                else if (touch.State == TouchLocationState.Released)
                    handler = Touchup;

                if (handler != null)
                    handler(this, new WMTouchEventArgs { Id = touch.Id, LocationX = (int)touch.Position.X, LocationY = (int)touch.Position.Y });
            }

            base.Update(gameTime);
        }
    }

    public interface ITouchManager
    {
        GestureManager Gestures { get; }
        XNATouchPanel TouchPanel { get; }
        Dictionary<int, TouchEventData> Touches{ get; }
    }
    /// <summary>
    /// A class rather than a struct, so TouchManager updates one shared instance per touch for its
    /// whole life.
    /// </summary>
    public class TouchEventData : EventArgs
    {
        public int ID;
        public Vector2 position;
        public Vector2 delta;
        public float elapsedTime;

    }
    public class GestureEventData : EventArgs
    {
        public int ID;
        public GestureTypes type;
        public Vector2 position;
        public Vector2 delta;
        public float elapsedTime;
        private Dictionary<int, TouchEventData> Touches;
    }

    public static class TouchSettings
    {
        /// <summary>
        /// Static and writable, so a change here affects every reader at once.
        /// </summary>
        public static float GestureProximity = 10;
        public static float DragThreshold = 10;
        public static float TapTime = 0.5f;
    }
    }
