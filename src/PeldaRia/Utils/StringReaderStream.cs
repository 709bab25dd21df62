using System;
using System.IO;
using System.Text;

namespace PeldaRia.Utils
{
    /// <summary>
    /// A read-only stream of a string's bytes in an encoding (no byte order mark), encoded a
    /// piece at a time as it is read, so a long string is never copied whole.
    /// </summary>
    public class StringReaderStream : Stream
    {
        private const int CharsPerPiece = 1024;

        private readonly string text;
        private readonly Encoder encoder;
        private readonly char[] chars = new char[CharsPerPiece];
        private readonly byte[] piece;
        private int textPosition;
        private int pieceLength;
        private int piecePosition;
        private long position;

        public StringReaderStream(string text, Encoding encoding)
        {
            this.text = text ?? throw new ArgumentNullException(nameof(text));
            encoder = encoding.GetEncoder();
            piece = new byte[encoding.GetMaxByteCount(CharsPerPiece)];
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => position;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = 0;
            while (read < count)
            {
                if (piecePosition == pieceLength && !NextPiece())
                {
                    break;
                }

                var n = Math.Min(count - read, pieceLength - piecePosition);
                Buffer.BlockCopy(piece, piecePosition, buffer, offset + read, n);
                piecePosition += n;
                read += n;
            }

            position += read;
            return read;
        }

        /// <summary>
        /// Encodes the next characters; false once the string and the encoder are used up.
        /// </summary>
        private bool NextPiece()
        {
            if (textPosition > text.Length)
            {
                return false;
            }

            var n = Math.Min(CharsPerPiece, text.Length - textPosition);
            text.CopyTo(textPosition, chars, 0, n);
            textPosition += n;
            var last = textPosition == text.Length;
            pieceLength = encoder.GetBytes(chars, 0, n, piece, 0, last);
            piecePosition = 0;
            if (last)
            {
                // Marks the end as reached once the final flush has been taken.
                textPosition = text.Length + 1;
            }

            return pieceLength > 0 || !last || NextPiece();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
