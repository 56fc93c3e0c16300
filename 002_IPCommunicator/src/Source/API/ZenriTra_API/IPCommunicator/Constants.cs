/*
 * Sets the 4096-byte buffer size used for each pipe read.
 */
namespace IPCommunicator
{
    internal class Constants
    {
        internal const int ChunkSize = 4096;
    }
}
