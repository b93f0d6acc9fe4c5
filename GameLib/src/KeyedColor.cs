/*
 * Keyframed color: keys and values live in two parallel lists kept in key order. GetValueAt finds
 * the span that holds a key and returns the color at its start or a blend across it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class KeyedColor
    {
        List<float> keys;
        List<Color> values;

        public KeyedColor()
        {
            keys = new List<float>();
            values = new List<Color>();
        }

        public Color GetValueAt(float key, KeySmoothingMode mode)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                // A key before the first or after the last clamps to the end color, and an empty
                // list falls through to black.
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
                           // Keys 0 and 10 holding black and white at key 2.5 give t = 0.25, a
                           // quarter of the way to white.
                           return Color.Lerp(values[i], values[i + 1], (key - keys[i]) / (keys[i + 1] - keys[i]));
                       }
                   }
                }
            }

            return Color.Black;
        }

        public void Add(float key, Color value)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                // Inserts before the first strictly larger key, so equal keys go after existing
                // ones in the order they were added.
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
