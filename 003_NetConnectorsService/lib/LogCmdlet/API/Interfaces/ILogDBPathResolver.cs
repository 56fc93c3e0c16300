/*
 * An interface with no members; LogDBPathResolver implements it.
 */
namespace LogCmdlet.API.Interfaces
{
    public interface ILogDBPathResolver
    {
    }
}
