using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Windows;

namespace GameLib.Input
{
    public interface ITouchManager
    {
        GestureManager Gestures { get; }
        XNATouchPanel TouchPanel { get; }
        Dictionary<int, TouchEventData> Touches{ get; }
    }
    /// <summary>
    /// Mutable per-touch record; the same instance is reused for every event of one touch.
    /// </summary>
    public class TouchEventData : EventArgs
    {
        public int ID;
        public Vector2 position;
        public Vector2 delta;
        /// <summary>
        /// Seconds since the touch went down, advanced by TouchManager.Update.
        /// </summary>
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
        /// Distances presumably in the same units as touch positions, which are world units when a
        /// camera is set.
        /// </summary>
        public static float GestureProximity = 10;
        public static float DragThreshold = 10;
        /// <summary>
        /// Seconds.
        /// </summary>
        public static float TapTime = 0.5f;
    }
    }
