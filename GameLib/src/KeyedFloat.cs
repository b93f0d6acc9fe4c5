/*
 * Keyframed float held in two parallel lists sorted by key. GetValueAt locates the pair of keys
 * around the requested one and either holds the earlier value or interpolates between the two.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class KeyedFloat
    {
        List<float> keys;
        List<float> values;

        public KeyedFloat()
        {
            keys = new List<float>();
            values = new List<float>();
        }

        public float GetValueAt(float key, KeySmoothingMode mode)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                // Out-of-range keys clamp to the first or last value, and an empty list falls
                // through to 0.
                if(i == 0 && keys[i] >= key)
                    return values[i];
                else if (i == keys.Count - 1 && keys[i] <= key)
                    return values[i];
                else if(keys[i] <= key && keys[i+1] >= key)
                {
                   switch(mode)
                   {
                       case KeySmoothingMode.None:
                       {
                           return values[i];
                       }
                       case KeySmoothingMode.Linear:
                       {
                           // Keys 0 and 4 holding 10 and 30 at key 1 give t = 0.25, so the result
                           // is 15.
                           return MathHelper.Lerp(values[i], values[i + 1], (key - keys[i]) / (keys[i + 1] - keys[i]));
                       }
                   }
                }
            }

            return 0;
        }

        public void Add(float key, float value)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                // The first strictly larger key marks the insertion point, keeping the lists
                // sorted and placing duplicates after earlier entries.
                if (keys[i] > key)
                {
                    keys.Insert(i, key);
                    values.Insert(i, value);
                    return;
                }
            }
            keys.Add(key);
            values.Add(value);
        }
    }
}
