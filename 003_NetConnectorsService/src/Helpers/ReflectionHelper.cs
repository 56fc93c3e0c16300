/*
 * Returns ReflectedType.Method for the stack frame at the given depth. Depth 1 is whichever method
 * called GetFullMethodName.
 */
using System.Diagnostics;

namespace NetConnectors.Helpers
{
    public static class ReflectionHelper
    {
        public static string GetFullMethodName(int depth = 1)
        {
            var frame = new StackTrace().GetFrame(depth);
            var mName = frame.GetMethod().Name;

            return $"{frame.GetMethod().ReflectedType.Name}.{mName}";
        }
    }
}
