/*
 * Contract for producing a pipe name as a string.
 */
namespace NetConnectors.IPC.Interfaces 
{
    public interface IPipeHelper
    {
        string CreatePipeName();
    }
}
