namespace PelroTo.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// True only for "", so a null value (ask for a new secret) is told apart from an empty one.
        /// </summary>
        public static bool IsExactlyEmpty(this string s)
        {
            return s != null && s.Length == 0;
        }
    }
}
