using UnityEngine;

namespace DoubleRaschel
{
    public static class DRMath
    {
        /// <summary>
        /// The least common multiple of a and b: 4 and 6 give 12.
        /// </summary>
        public static int lcd(int a, int b)
        {
            int x = a;
            int y = b;
            while (y != 0)
            {
                int rest = x % y;
                x = y;
                y = rest;
            }
            return a / x * b;
        }

        /// <summary>
        /// The point at t (0 to 1) of the cubic Bezier curve with control points p0 to p3.
        /// </summary>
        public static Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            float u = 1 - t;
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }
    }
}
