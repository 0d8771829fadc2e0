/*
 * Segment between two points; slope is the change in y per unit of x and slopeX is the change in x
 * per unit of y. For example, from (0,0) to (2,1) gives a slope of 0.5 and a slopeX of 2.
 */
using UnityEngine;

public struct Line2D
{
    public Line2D(Vector2 a1, Vector2 b1)
    {
        a = a1;
        b = b1;
    }
    public Vector2 a;
    public Vector2 b;

    public float slopeX
    {
        get
        {
            if (b.y > a.y)
            {
                return (b.x - a.x) / (b.y - a.y);
            }
            else
            {
                return (a.x - b.x) / (a.y - b.y);
            }
        }
    }

    public float slope
    {
        get
        {
            if (b.x > a.x)
            {
                return (b.y - a.y) / (b.x - a.x);
            }
            else
            {
                return (a.y - b.y) / (a.x - b.x);
            }
        }
    }
}
