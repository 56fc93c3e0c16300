/*
 * Collects one pipe message by reading 4096-byte chunks until IsMessageComplete turns true, then
 * decodes all gathered bytes as UTF-8 at once. Joining the chunks before decoding keeps multibyte
 * characters intact when a read splits them.
 */
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace IPCommunicator.Helpers
{
    public static class PipeStreamExtension
    {
        public static string GetString(this PipeStream stream)
        {
            using (var ms = new MemoryStream())
            {
                var buffer = new byte[Constants.ChunkSize];

                do
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    ms.Write(buffer, 0, read);
                }
                while (!stream.IsMessageComplete);

                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
