/*
 * Value types for a rectangle given by its four edges and for a point, laid out in the field order
 * of the Win32 RECT and POINT structures, with value equality and matching operators.
 */
using System;

namespace AdsHelper
{
    [Serializable]
    public struct RECT
    {
        /// <summary>
        /// Structs use sequential layout by default, so this declaration order sets the memory
        /// layout. Reordering these fields would change it.
        /// </summary>
        private int _left;
        private int _top;
        private int _right;
        private int _bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            _left = left;
            _top = top;
            _right = right;
            _bottom = bottom;
        }

        public override bool Equals(object obj)
        {
            if (obj is RECT)
            {
                var other = (RECT)obj;
                return other._bottom == _bottom && other._left == _left && other._right == _right && other._top == _top;
            }
            // For null or any other type, ValueType.Equals returns false.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // XORs the four edges, so equal rectangles always share a hash. For example, (0,0,5,5)
            // and (5,5,0,0) both give 0, which still meets the hash contract.
            return _bottom.GetHashCode() ^ _left.GetHashCode() ^ _right.GetHashCode() ^ _top.GetHashCode();
        }

        /// <summary>
        /// Compares all four edges, giving the same result as Equals.
        /// </summary>
        public static bool operator ==(RECT first, RECT second)
        {
            return first._bottom == second._bottom && first._left == second._left && first._right == second._right && first._top == second._top;
        }

        public static bool operator !=(RECT first, RECT second)
        {
            return !(first == second);
        }

        public int Left
        {
            get { return _left; }
            set { _left = value; }
        }

        public int Top
        {
            get { return _top; }
            set { _top = value; }
        }

        public int Right
        {
            get { return _right; }
            set { _right = value; }
        }

        public int Bottom
        {
            get { return _bottom; }
            set { _bottom = value; }
        }
    }

    [Serializable]
    public struct POINT
    {
        /// <summary>
        /// The same sequential layout rule applies here: X, then Y.
        /// </summary>
        private int _x;
        private int _y;

        public POINT(int x, int y)
        {
            _x = x;
            _y = y;
        }

        public int X
        {
            get { return _x; }
            set { _x = value; }
        }

        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public override bool Equals(object obj)
        {
            if (obj is POINT)
            {
                var other = (POINT)obj;
                return other._x == _x && other._y == _y;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // XOR of both coordinates, so any point with X equal to Y, such as (3,3), hashes to 0.
            return _x.GetHashCode() ^ _y.GetHashCode();
        }

        public static bool operator ==(POINT first, POINT second)
        {
            return first._x == second._x && first._y == second._y;
        }

        public static bool operator !=(POINT first, POINT second)
        {
            return !(first == second);
        }
    }
}
