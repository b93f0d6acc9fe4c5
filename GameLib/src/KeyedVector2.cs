/*
 * Keyframed Vector2 stored as parallel key and value lists in ascending key order. GetValueAt
 * picks the segment that contains the key and returns its start vector or a per-component blend
 * along it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLib
{
    public class KeyedVector2
    {
        List<float> keys;
        List<Vector2> values;

        public KeyedVector2()
        {
            keys = new List<float>();
            values = new List<Vector2>();
        }

        public Vector2 GetValueAt(float key, KeySmoothingMode mode)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                // Keys outside the range clamp to the nearest end vector, and an empty list falls
                // through to the zero vector.
                if (i == 0 && keys[i] >= key)
                    return values[i];
                else if (i == keys.Count - 1 && keys[i] <= key)
                    return values[i];
                else if (keys[i] <= key && keys[i + 1] >= key)
                {
                    switch (mode)
                    {
                        case KeySmoothingMode.None:
                            {
                                return values[i];
                            }
                        case KeySmoothingMode.Linear:
                            {
                                // Keys 0 and 2 holding (0,0) and (4,8) at key 1 give t = 0.5 and
                                // return (2,4).
                                return Vector2.Lerp(values[i], values[i + 1], (key - keys[i]) / (keys[i + 1] - keys[i]));
                            }
                    }
                }
            }

            return new Vector2(0, 0);
        }

        public void Add(float key, Vector2 value)
        {
            for (int i = 0; i < keys.Count; i++)
            {
                // Inserts ahead of the first strictly greater key, so equal keys keep the order
                // they were added in.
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
