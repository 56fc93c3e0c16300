// Stand-in for Windows message-mode named pipes: System.IO.Pipes' PipeStream, NamedPipeServerStream and
// NamedPipeClientStream with PipeTransmissionMode.Message, ReadMode and IsMessageComplete, which throw
// PlatformNotSupportedException on Linux (Mono and .NET). Declared in namespace IPCommunicator, these take
// precedence over `using System.IO.Pipes;` in IPCommunicator's files. Each Write is one message, sent over
// a byte-mode pipe as a 4-byte length and the bytes; Read never reads past the end of the current message.
using System;
using System.IO;
using System.IO.Pipes;

namespace IPCommunicator
{
    public abstract class PipeStream : IDisposable
    {
        protected readonly System.IO.Pipes.PipeStream Pipe;
        private int _messageLeft;

        protected PipeStream(System.IO.Pipes.PipeStream pipe)
        {
            Pipe = pipe;
        }

        public bool IsConnected => Pipe.IsConnected;

        public PipeTransmissionMode ReadMode { get; set; }

        public bool IsMessageComplete
        {
            get
            {
                if (ReadMode != PipeTransmissionMode.Message) throw new InvalidOperationException("ReadMode is not Message.");
                return _messageLeft == 0;
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (_messageLeft == 0)
            {
                var length = new byte[4];
                if (!ReadAll(length)) return 0;
                _messageLeft = BitConverter.ToInt32(length, 0);
            }

            int read = Pipe.Read(buffer, offset, Math.Min(count, _messageLeft));
            if (read == 0 && _messageLeft > 0) throw new EndOfStreamException("The pipe closed in the middle of a message.");
            _messageLeft -= read;
            return read;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            var message = new byte[4 + count];
            BitConverter.GetBytes(count).CopyTo(message, 0);
            Array.Copy(buffer, offset, message, 4, count);
            Pipe.Write(message, 0, message.Length);
        }

        public void Dispose() => Pipe.Dispose();

        private bool ReadAll(byte[] bytes)
        {
            for (int done = 0, read; done < bytes.Length; done += read)
            {
                read = Pipe.Read(bytes, done, bytes.Length - done);
                if (read == 0) return false;
            }
            return true;
        }
    }

    public sealed class NamedPipeServerStream : PipeStream
    {
        public NamedPipeServerStream(string pipeName, PipeDirection direction, int maxNumberOfServerInstances, PipeTransmissionMode transmissionMode)
            : base(new System.IO.Pipes.NamedPipeServerStream(pipeName, direction, maxNumberOfServerInstances, PipeTransmissionMode.Byte))
        {
            ReadMode = transmissionMode;
        }

        public void WaitForConnection() => ((System.IO.Pipes.NamedPipeServerStream)Pipe).WaitForConnection();
    }

    public sealed class NamedPipeClientStream : PipeStream
    {
        public NamedPipeClientStream(string serverName, string pipeName, PipeDirection direction)
            : base(new System.IO.Pipes.NamedPipeClientStream(serverName, pipeName, direction))
        {
        }

        public void Connect(int timeout) => ((System.IO.Pipes.NamedPipeClientStream)Pipe).Connect(timeout);
    }
}
