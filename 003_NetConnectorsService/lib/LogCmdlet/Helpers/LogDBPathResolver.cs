/*
 * Implements the member-less ILogDBPathResolver and adds no members of its own.
 */
using LogCmdlet.API.Interfaces;

namespace LogCmdlet.Helpers
{
    public class LogDBPathResolver : ILogDBPathResolver
    {
    }
}
