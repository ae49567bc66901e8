/*
 * Compares doubles with a tolerance that defaults to 0.1. Strict comparisons need the difference
 * to exceed the tolerance, and equality needs it to be below. For example, 1.0 against 1.05 is
 * equal but not less, and 1.0 against 1.2 is less.
 */
using System;

namespace LantaNix.Utilities.Extensions
{
    public static class DoubleExtensions
    {
        private const double defaultTolerance = 0.1;

        public static bool IsLessThan(this double first, double second, double tolerance = defaultTolerance)
        {
            return second - first > tolerance;
        }

        public static bool IsMoreThan(this double first, double second, double tolerance = defaultTolerance)
        {
            return first - second > tolerance;
        }

        public static bool IsEqualTo(this double first, double second, double tolerance = defaultTolerance)
        {
            return Math.Abs(first - second) < tolerance;
        }

        /// <summary>
        /// Always uses the default tolerance, because this overload takes no tolerance argument.
        /// </summary>
        public static bool IsLessThanOrEquals(this double first, double second)
        {
            return first.IsLessThan(second, defaultTolerance) || first.IsEqualTo(second, defaultTolerance);
        }

        public static bool IsMoreThanOrEquals(this double first, double second)
        {
            return first.IsMoreThan(second, defaultTolerance) || first.IsEqualTo(second, defaultTolerance);
        }

        /// <summary>
        /// Without bounds, val must lie more than 0.1 inside both min and max; for min 0 and max 1,
        /// 0.05 fails while 0.5 passes. With bounds included, values within 0.1 of either bound
        /// also pass.
        /// </summary>
        public static bool IsInbetween(this double val, double min, double max, bool includingMinMax = false)
        {
            if (includingMinMax)
                return val.IsLessThanOrEquals(max) && val.IsMoreThanOrEquals(min);

            return val.IsLessThan(max, defaultTolerance) && val.IsMoreThan(min, defaultTolerance);
        }
    }
}
