/*
 * Contract for getting the current time as a string.
 */
namespace NetConnectors.Interfaces
{
    public interface ITimeHelper
    {
        string GetCurrentTimeString();
    }
}
