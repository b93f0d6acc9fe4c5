/*
 * Game component that moves Value back and forth between 0 and 1, taking Interval seconds for each
 * leg, and calls BounceOne at the top and BounceZero at the bottom. Sin and Cos of the current
 * value are computed only when asked and cached until the next Update marks them stale. Paused
 * makes Update return at once, freezing both the value and its direction.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class Oscillator : GameComponent , IOscillator
    {
        /* How long (In Seconds) the value takes to travel from 0 to 1 or back */
        float interval = 1f;
        float currentvalue;
        float currentSin;
        float currentCos;

        /// <summary>
        /// Starts true because the cached 0 already equals the sine of the starting value 0; the
        /// cosine still has to be computed, so its flag starts false.
        /// </summary>
        bool sinUpdated = true;
        bool cosUpdated = false;
        bool direction = true;
        bool paused;

        EventOne One;
        EventZero Zero;

        public Oscillator(Game game,float interval)
            : base(game)
        {
            this.interval = interval;
        }


        public bool Paused
        {
            get { return paused; }
            set { paused = value; }
        }

        public float Value
        {
            get { return currentvalue; }
        }

        public float Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public EventOne BounceOne
        {
            get { return One; }
            set { One = value; }
        }

        public EventZero BounceZero
        {
            get { return Zero; }
            set { Zero = value; }
        }

        float IOscillator.Sin()
        {
            if (!sinUpdated)
            {
                currentSin = (float)Math.Sin(currentvalue);
                sinUpdated = true;
            }
            return currentSin;

        }

        float IOscillator.Cos()
        {
            if (!cosUpdated)
            {
                currentCos = (float)Math.Cos(currentvalue);
                cosUpdated = true;
            }
            return currentCos;
        }

        public override void Update(GameTime time)
        {
            if (paused)
                return;

            if (direction)
            {
                // The step is elapsed time over the interval: with Interval 2 and a 0.5 second
                // frame, the value rises by 0.25.
                currentvalue += ((float)time.ElapsedGameTime.TotalSeconds / interval);

                if (currentvalue >= 1)
                {
                    // The overshoot is reflected back, so 1.1 becomes 0.9.
                    currentvalue = 1 - (currentvalue - 1);
                    direction = false;
                    // The callback is invoked directly, so BounceOne and BounceZero must be set
                    // before the value first reaches an end, or the call throws.
                    One();
                }
            }
            else
            {
                currentvalue -= ((float)time.ElapsedGameTime.TotalSeconds / interval);

                if (currentvalue <= 0)
                {
                    // At the bottom the value is clamped to 0 rather than reflected.
                    currentvalue = 0;
                    direction = true;
                    Zero();
                }
            }

            sinUpdated = false;
            cosUpdated = false;
        }


    }

}
