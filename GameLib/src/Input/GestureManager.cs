/*
 * Holds gesture start, update and end events, a dictionary of gesture data keyed by integer id,
 * and a flag for waiting gestures. RegisterObject and UnRegisterObject add or remove one handler
 * on each of the three events together, so the same three handlers passed to one should be passed
 * to the other.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib.Input
{
    public class GestureManager
    {
        Dictionary<int, GestureEventData> Gestures;
        bool GesturesWaiting;

        private event EventHandler<GestureEventData> GestureStart;
        private event EventHandler<GestureEventData> GestureUpdate;
        private event EventHandler<GestureEventData> GestureEnd;
        
        

        private void RegisterObject(EventHandler<GestureEventData> Start, EventHandler<GestureEventData> Move, EventHandler<GestureEventData> End)
        {
            GestureStart += Start;
            GestureUpdate += Move;
            GestureEnd += End;
        }

        private void UnRegisterObject(EventHandler<GestureEventData> Start, EventHandler<GestureEventData> Move, EventHandler<GestureEventData> End)
        {
            GestureStart -= Start;
            GestureUpdate -= Move;
            GestureEnd -= End;
        }
    }
}
