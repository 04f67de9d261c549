using System;

namespace Battlepaths
{
    /// <summary>
    /// A pair of integers: a tile position, a map size, a direction or an offset. Two tupels with
    /// the same X and Y are equal (==, Equals and as a dictionary key).
    /// </summary>
    public class IntTupel
    {
        public IntTupel()
        {
        }

        public IntTupel(int x, int y)
        {
            X = x;
            Y = y;
        }

        public IntTupel(IntTupel other)
        {
            X = other.X;
            Y = other.Y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public static IntTupel operator +(IntTupel a, IntTupel b)
        {
            return new IntTupel(a.X + b.X, a.Y + b.Y);
        }

        public static IntTupel operator -(IntTupel a, IntTupel b)
        {
            return new IntTupel(a.X - b.X, a.Y - b.Y);
        }

        public static IntTupel operator *(IntTupel a, int f)
        {
            return new IntTupel(a.X * f, a.Y * f);
        }

        public static bool operator ==(IntTupel a, IntTupel b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(IntTupel a, IntTupel b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as IntTupel);
        }

        public override int GetHashCode()
        {
            return X * 397 ^ Y;
        }

        /// <summary>
        /// True when neither component is negative, i.e. the tupel can be a position on a map.
        /// </summary>
        public bool AreComponentsPositive()
        {
            return X >= 0 && Y >= 0;
        }

        /// <summary>
        /// Angle of the tupel as a vector, from the positive X axis towards positive Y (clockwise
        /// on the screen, where Y points down).
        /// </summary>
        public float GetAngleInRadians()
        {
            return (float)Math.Atan2(Y, X);
        }

        /// <summary>
        /// Length of the tupel as a vector.
        /// </summary>
        public double GetDistance()
        {
            return Math.Sqrt(X * X + Y * Y);
        }

        /// <summary>
        /// Number of single steps up, down, left or right it takes to cover the tupel as a
        /// vector; 1 means orthogonally adjacent.
        /// </summary>
        public int GetTileDistance()
        {
            return Math.Abs(X) + Math.Abs(Y);
        }

        /// <summary>
        /// True when the point lies inside the rectangle or on its border.
        /// </summary>
        public bool IsInOrOnRectangle(IntTupel upperLeft, IntTupel lowerRight)
        {
            return X >= upperLeft.X && X <= lowerRight.X && Y >= upperLeft.Y && Y <= lowerRight.Y;
        }

        public override string ToString()
        {
            return X + "," + Y;
        }
    }
}
