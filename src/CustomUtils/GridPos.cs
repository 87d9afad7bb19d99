using System;
using UnityEngine;

namespace CustomUtils
{
    /// <summary>
    /// A board cell: r is the row (0 at the top) and c the column. X and Y read the same cell as
    /// column and row, and adding a Vector2 moves x columns and y rows.
    /// </summary>
    [Serializable]
    public struct GridPos
    {
        public int r;
        public int c;

        public GridPos(int r, int c)
        {
            this.r = r;
            this.c = c;
        }

        public int X { get { return c; } }
        public int Y { get { return r; } }

        public static GridPos operator +(GridPos a, GridPos b)
        {
            return new GridPos(a.r + b.r, a.c + b.c);
        }

        public static GridPos operator +(GridPos a, Vector2 b)
        {
            return new GridPos(a.r + (int)b.y, a.c + (int)b.x);
        }

        public static bool operator ==(GridPos a, GridPos b)
        {
            return a.r == b.r && a.c == b.c;
        }

        public static bool operator !=(GridPos a, GridPos b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is GridPos && this == (GridPos)obj;
        }

        public override int GetHashCode()
        {
            return r * 397 ^ c;
        }
    }
}
