using System.Globalization;
using System.Linq;

namespace System
{
    /// <summary>
    /// Shorthands that the controllers call on strings and status codes.
    /// </summary>
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The value as a number, such as 404 for HttpStatusCode.NotFound; defaultValue when it is null.
        /// </summary>
        public static int ToInt32(this IConvertible value, int defaultValue)
        {
            return value == null ? defaultValue : value.ToInt32(CultureInfo.InvariantCulture);
        }

        public static bool IsInSet<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }
    }
}
