namespace Kernel.Domain.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// Compares two texts ignoring case; a null text equals only another null.
        /// </summary>
        public static bool EqualsTo(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
