/*
 * Holds response bytes in memory so a subclass can rewrite them as text before they reach the
 * inner stream. Write collects bytes until the size limit would be passed, and after that the held
 * bytes and all later writes go straight through. Close lets Finish rewrite the held output only
 * if that never happened. SetInnerStream must be called first, because the stream members forward
 * to the inner stream.
 */
using Core;
using System;

namespace Http
{
    internal abstract class TextBufferedStream : ModuleStream
    {
        protected IRequestContext context;
        protected System.IO.Stream baseStream;
        private bool _outputHasBeenReceived;
        private readonly long _outputSize;
        private System.Text.Encoding _outputEncoding;
        private long _outputPosition;
        /// <summary>
        /// Write fills it and Read drains the inner stream into it. ReadText decodes it and
        /// WriteText empties it.
        /// </summary>
        protected readonly HashBuilder buffer = new HashBuilder();
        private const string CONTENT_TYPE_PLUGIN_PARAM = "content-type-charset";
        private const int COPYING_BLOCK_SIZE = 4096;

        protected abstract void Finish();

        protected TextBufferedStream(IRequestContext httpContext, long outputSize)
        {
            this.context = httpContext;
            this._outputSize = outputSize;
            this._outputEncoding = (System.Text.Encoding)null;
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return this.baseStream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return this.baseStream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                return this.baseStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return this.baseStream.Position;
            }
            set
            {
                this.baseStream.Position = value;
            }
        }

        protected System.Text.Encoding Encoding
        {
            // Taken from the response on first use and cached, so later changes to the response
            // encoding are not seen.
            get { return this._outputEncoding ?? (this._outputEncoding = this.context.Response.ContentEncoding); }
        }

        public override void Flush()
        {
            this.baseStream.Flush();
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return this.baseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.baseStream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            long num = (long)count;
            // The inner stream is drained only while nothing has been returned yet: 8192-byte
            // blocks are read until a read returns 0, then OnBufferFilled runs. With count 0 the
            // loop is skipped.
            if (0L == this._outputPosition)
            {
                byte[] buffer1 = new byte[8192];
                while (0L != num)
                {
                    num = (long)this.baseStream.Read(buffer1, 0, 8192);
                    if (num > 0L)
                        this.buffer.AppendRange(buffer1, 0, (int)num);
                }
                // An empty inner stream returns 0 without OnBufferFilled, and the next call tries
                // to drain again.
                if (0L == this.buffer.Length)
                    return 0;
                this.OnBufferFilled();
            }
            if (this._outputPosition >= this.buffer.Length)
                return 0;
            long length = 0;
            // Copies at most count bytes: with 10000 held and count 4096, calls return 4096, 4096,
            // 1808, then 0.
            if ((long)count >= this.buffer.Length - this._outputPosition)
                length = this.buffer.Length - this._outputPosition;
            else
                length = (long)count;
            Array.Copy((Array)this.buffer.ToArray(), this._outputPosition, (Array)buffer, (long)offset, length);
            this._outputPosition = this._outputPosition + length;
            return (int)length;
        }

        /// <summary>
        /// Holds the output up to the size limit (none when not positive); past it, what was held
        /// and the rest go out unchanged.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // With limit 10 and 8 bytes held, a 3-byte write makes 11, so the 8 held bytes and
            // then the 3 new ones go out.
            if (!this._outputHasBeenReceived && (this._outputSize <= 0L || this.buffer.Length + count <= this._outputSize))
            {
                this.buffer.AppendRange(buffer, offset, count);
                return;
            }
            this.WriteHeld();
            this.baseStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Finish turns the held output into the response; what it leaves goes out as it was.
        /// </summary>
        public override void Close()
        {
            // Finish must run before WriteHeld, which marks output as sent and empties the buffer.
            if (!this._outputHasBeenReceived) this.Finish();
            this.WriteHeld();
            this.baseStream.Close();
        }

        private void WriteHeld()
        {
            // Once this is set, every later Write and Close bypasses the buffer.
            this._outputHasBeenReceived = true;
            byte[] held = this.buffer.ToArray();
            if (held.Length > 0) this.baseStream.Write(held, 0, held.Length);
            this.buffer.Reset();
        }

        public override void SetInnerStream(System.IO.Stream listener)
        {
            // Every forwarding member uses baseStream, so a null inner stream is refused here.
            if (listener == null)
                throw new ArgumentException("parent Stream sould be exists");
            this.baseStream = listener;
        }

        protected virtual void OnBufferFilled()
        {
        }

        /// <summary>
        /// When the context check holds, the encoded text is also chunk-encoded in 4096-byte
        /// blocks. The text goes straight to the inner stream, and the buffer is then reset so
        /// Close does not send the held bytes again.
        /// </summary>
        protected void WriteText(string inputString)
        {
            byte[] bytes;
            if (this.context.__nd9b459ca68dcfe4f6cdab3d9())
            {
                byte[] numArray = this.Encoding.GetBytes(inputString);
                bytes = LineReader.EncodeChunked(numArray, 4096);
            }
            else
                bytes = this.Encoding.GetBytes(inputString);
            this.baseStream.Write(bytes, 0, bytes.Length);
            this.buffer.Reset();
        }

        protected string ReadText()
        {
            // Undoes chunking under the same context check as WriteText before decoding the whole
            // buffer.
            if (this.context.__nd9b459ca68dcfe4f6cdab3d9())
            {
                byte[] numArray = LineReader.DecodeChunked(this.buffer.ToArray());
                return this.Encoding.GetString(numArray);
            }
            return this.Encoding.GetString(this.buffer.ToArray());
        }
    }
}
