/*
 * Holds shared string constants; Operations.Search carries the operation name "SEARCH".
 */
namespace NetConnectors.Communication
{
    internal static class Constants
    {
        public static class Operations
        {
            public const string Search = "SEARCH";
        }
    }
}
