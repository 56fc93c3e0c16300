/*
 * Trims trailing whitespace and NUL characters from a StringBuilder in place and returns that same
 * builder. Null or empty input comes back unchanged.
 */
using System.Text;

namespace IPCommunicator.Helpers
{
    internal static class StringBuilderExtensions
    {
        public static StringBuilder TrimEnd(this StringBuilder sb)
        {
            if (sb == null || sb.Length == 0)
                return sb;

            int i = sb.Length - 1;
            for (; i >= 0; i--)
                if (!char.IsWhiteSpace(sb[i]) && sb[i] != '\0')
                    break;

            if (i < sb.Length - 1)
                sb.Length = i + 1;

            return sb;
        }
    }
}
