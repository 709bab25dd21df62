using System.IO;

namespace Sydenor.Backend.Utils.IO
{
    /// <summary>
    /// Writes values in little-endian order into a memory stream and hands back its bytes.
    /// Over a given buffer the stream keeps that buffer's size, so the bytes not written stay
    /// as the buffer held them.
    /// </summary>
    public class MemoryStreamWriter
    {
        private readonly MemoryStream stream;
        private readonly BinaryWriter writer;

        /// <summary>
        /// A writer over a stream that grows with what is written.
        /// </summary>
        public MemoryStreamWriter()
            : this(new MemoryStream())
        {
        }

        /// <summary>
        /// A writer over a fixed buffer, written from its start.
        /// </summary>
        public MemoryStreamWriter(byte[] buffer)
            : this(new MemoryStream(buffer))
        {
        }

        private MemoryStreamWriter(MemoryStream stream)
        {
            this.stream = stream;
            writer = new BinaryWriter(stream);
        }

        public void Write(byte value)
        {
            writer.Write(value);
        }

        public void Write(byte[] value)
        {
            writer.Write(value);
        }

        public void Write(double value)
        {
            writer.Write(value);
        }

        /// <summary>
        /// The stream's bytes: all of a fixed buffer, or what was written to a growing stream.
        /// </summary>
        public byte[] GetBytes()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }
}
