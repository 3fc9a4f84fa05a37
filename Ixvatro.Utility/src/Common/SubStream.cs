/*
 * Exposes a read-only window of a seekable base stream that starts at a fixed offset and runs for
 * a fixed length. The window keeps its own position, and each Read seeks the base stream to offset
 * plus that position while holding a lock on the base stream. That lock serializes reads by any
 * windows sharing one base stream. Disposing drops the reference to the base stream without
 * closing it, after which the checked members throw ObjectDisposedException.
 */
using System;
using System.IO;

namespace Ixvatro.Utility.Common
{
    public class SubStream : Stream
    {
        /// <summary>
        /// This field is set to null on dispose, and CheckDisposed tests it.
        /// </summary>
        private Stream _baseStream;
        private long _baseStreamOffset;
        private readonly long _length;
        /// <summary>
        /// The position is relative to the window start, and only Seek and Read change it.
        /// </summary>
        private long _position;

        /// <summary>
        /// Creates a substream of base stream for a portion defined by an offset and a length
        /// </summary>
        /// <param name="baseStream">Stream from which the substream is to be extracted</param>
        /// <param name="baseStreamOffset">Offset from which the data is to be extracted</param>
        /// <param name="length">
        /// Length of the substream which has to extracted.
        /// </param>
        public SubStream(Stream baseStream, long baseStreamOffset, long length)
        {
            if (baseStream == null)
            {
                throw new ArgumentNullException("baseStream");
            }

            if (!baseStream.CanRead)
            {
                throw new ArgumentException("Base stream is not readable");
            }

            if (!baseStream.CanSeek)
            {
                throw new ArgumentException("Base stream is not seekable");
            }

            if (baseStreamOffset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            this._baseStream = baseStream;
            this._baseStreamOffset = baseStreamOffset;
            this._length = length;
        }

        #region Read
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Locking the base stream keeps one caller's seek and read together when other readers
            // share that stream.
            lock (_baseStream)
            {
                CheckDisposed();

                long virtualBytesRemaining = _length - _position;
                if (virtualBytesRemaining <= 0) return 0;

                // For example, length 50, position 40 and count 20 leave 10 bytes remaining, so
                // only 10 bytes are requested, starting at base offset plus 40.
                if (virtualBytesRemaining < count) count = (int)virtualBytesRemaining;

                _baseStream.Seek(_baseStreamOffset + _position, SeekOrigin.Begin);

                int num = _baseStream.Read(buffer, offset, count);

                // The position advances by the bytes actually read, which can be fewer than
                // requested.
                _position += num;

                return num;
            }
        }

        private void CheckDisposed()
        {
            if (_baseStream == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
        #endregion

        #region Not Supported

        public override long Length
        {
            get
            {
                CheckDisposed();
                return _length;
            }
        }

        public override bool CanRead { get { CheckDisposed(); return true; } }

        public override bool CanWrite { get { CheckDisposed(); return false; } }

        public override bool CanSeek { get { CheckDisposed(); return true; } }

        public override long Position
        {
            get { CheckDisposed(); return _position; }
            // The position can be changed only through Seek.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Only the window position moves here; the base stream is seeked on the next Read. A
        /// position at or past the length makes Read return 0.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Begin)
            {
                _position = offset;
            }
            else if (origin == SeekOrigin.Current)
            {
                _position = _position + offset;
            }
            else if (origin == SeekOrigin.End)
            {
                _position = _length + offset;
            }

            return _position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
            lock (_baseStream)
            {
                CheckDisposed();
                _baseStream.Flush();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // The base stream is not disposed here, so it stays open for its owner.
                if (_baseStream != null)
                {
                    _baseStream = null;
                }
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
