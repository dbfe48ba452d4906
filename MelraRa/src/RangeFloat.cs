/*
 * Center is the midpoint: min 2 and max 6 give 4.
 */
using UnityEngine;

public class RangeFloat
{
    public float min;
    public float max;

    public float Center => min + (max - min) / 2;

    public RangeFloat(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
