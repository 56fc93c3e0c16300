/*
 * Wraps a string in double quotes; a null string yields just the two quotes.
 */
namespace NetConnectors.Extensions
{
    public static class StringExtensions
    {
        public static string ToConsoleString(this string str)
        {
            return "\"" + str + "\"";
        }
    }
}
