/*
 * Turns raw touch events from XNATouchPanel into TouchEventData records kept per touch id, and
 * passes them on to registered listeners. The constructor registers the ITouchManager service,
 * creates the panel, which adds itself as a component, and subscribes to its three events. A down
 * creates the record, each move updates its position and delta in place, and an up reports it once
 * more and then removes it. Update ages every live record by the frame time. When Camera is set,
 * positions are unprojected into world space; otherwise they stay in screen pixels.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GameLib.Camera;

namespace GameLib.Input
{
    public class TouchManager : GameComponent, ITouchManager
    {
        private GestureManager GM;
        private XNATouchPanel panel;
        private Dictionary<int, TouchEventData> touches;

        public GestureManager Gestures { get { return GM; } }
        public XNATouchPanel TouchPanel { get { return panel; } }
        public Dictionary<int, TouchEventData> Touches { get { return touches; } }

        /// <summary>
        /// Gets or sets the 2D camera used for location calculation
        /// </summary>
        public Camera2D Camera { get; set; }


        private event EventHandler<TouchEventData> TouchDown; 
        private event EventHandler<TouchEventData> TouchMove; 
        private event EventHandler<TouchEventData> TouchUp; 

        public TouchManager(Game game) : base(game)
        {
            Game.Components.Add(this);
            Game.Services.AddService(typeof(ITouchManager), this);

            GM = new GestureManager();
            panel = new XNATouchPanel(this);
            touches = new Dictionary<int, TouchEventData>();


            panel.Touchdown += new EventHandler<XNATouchPanel.WMTouchEventArgs>(OnTouchDown);
            panel.TouchMove += new EventHandler<XNATouchPanel.WMTouchEventArgs>(OnTouchMove);
            panel.Touchup += new EventHandler<XNATouchPanel.WMTouchEventArgs>(OnTouchUp);


        }

        public void RegisterObject(EventHandler<TouchEventData> Down, EventHandler<TouchEventData> Move, EventHandler<TouchEventData> Up)
        {
            TouchDown += Down;
            TouchMove += Move;
            TouchUp += Up;
        }

        public void UnRegisterObject(EventHandler<TouchEventData> Down, EventHandler<TouchEventData> Move, EventHandler<TouchEventData> Up)
        {
            TouchDown -= Down;
            TouchMove -= Move;
            TouchUp -= Up;
        }

        public override void Update(GameTime gameTime)
        {
            
            // Only a field of each record changes, not the dictionary, so looping over Keys is
            // allowed; TouchEventData is a class, so the indexer returns the stored object itself.
            foreach (int ID in touches.Keys)
                touches[ID].elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;




            base.Update(gameTime);
        }
        public void OnTouchDown(object sender, XNATouchPanel.WMTouchEventArgs e)
        {
            TouchEventData eventArgs = new TouchEventData();
            eventArgs.ID = e.Id;

            if (Camera != null) // If the camera was defined, use the unproject function to convert screen space to 2d world space
            {
                // With the camera's starting matrices and an 800 by 600 viewport and camera size,
                // pixel (400,300) maps to world (0,0) and pixel (0,0) maps to (-400,-300).
                Vector3 pos = Game.GraphicsDevice.Viewport.Unproject(new Vector3(e.LocationX, e.LocationY, 0), ((ICamera2D)Camera).Projection, ((ICamera2D)Camera).View, Matrix.Identity);
                eventArgs.position = new Vector2(pos.X, pos.Y);
            }
            else
            {
                eventArgs.position = new Vector2(e.LocationX, e.LocationY); // If the camera wasn't defined, use the screen coordinates anyways
            }
            
            eventArgs.delta = Vector2.Zero;
            eventArgs.elapsedTime = 0;
            // Stored before listeners run, so they can already see it in Touches; a second down
            // for a live id makes Add throw.
            touches.Add(eventArgs.ID, eventArgs);

            if (TouchDown != null)
                TouchDown(this, eventArgs);
        }

        public void OnTouchMove(object sender, XNATouchPanel.WMTouchEventArgs e)
        {
            // Throws KeyNotFoundException for an id with no earlier down.
            TouchEventData eventArgs = touches[e.Id];
            Vector3 pos;
            if (Camera != null)
            {
                pos = Game.GraphicsDevice.Viewport.Unproject(new Vector3(e.LocationX, e.LocationY, 0), ((ICamera2D)Camera).Projection, ((ICamera2D)Camera).View, Matrix.Identity);
            }
            else
            {
                pos = new Vector3(e.LocationX, e.LocationY, 0);
            }
            // Delta is the change since the last reported position, in the same space: moving from
            // (10,20) to (13,18) gives (3,-2).
            eventArgs.delta.X = pos.X - eventArgs.position.X;
            eventArgs.delta.Y = pos.Y - eventArgs.position.Y;
            eventArgs.position = new Vector2(pos.X, pos.Y);

            if (TouchMove != null)
                TouchMove(this, eventArgs);
        }

        public void OnTouchUp(object sender, XNATouchPanel.WMTouchEventArgs e)
        {
            TouchEventData eventArgs = touches[e.Id];
            Vector3 pos;
            if (Camera != null)
            {
                pos = Game.GraphicsDevice.Viewport.Unproject(new Vector3(e.LocationX, e.LocationY, 0), ((ICamera2D)Camera).Projection, ((ICamera2D)Camera).View, Matrix.Identity);
            }
            else
            {
                pos = new Vector3(e.LocationX, e.LocationY, 0);
            }
            eventArgs.delta.X = pos.X - eventArgs.position.X;
            eventArgs.delta.Y = pos.Y - eventArgs.position.Y;
            eventArgs.position = new Vector2(pos.X, pos.Y);

            if (TouchUp != null)
                TouchUp(this, eventArgs);

            // Removed only after listeners ran, so the record is still in Touches during their
            // callbacks.
            touches.Remove(e.Id);
        }
    }
}
