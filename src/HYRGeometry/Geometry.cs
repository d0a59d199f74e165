/*
 * The tolerance bound is inclusive, so IsEqual(1.0, 1.001, 0.001) is true.
 */
using System;

namespace HYRGeometry
{
    /// <summary>
    /// 几何比较
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// 两数在容差内相等
        /// </summary>
        public static bool IsEqual(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }
    }
}
