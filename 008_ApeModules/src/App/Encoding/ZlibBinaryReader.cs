/*
 * Reads bytes through a ZlibStream. Raw input from the wrapped stream is pulled into a 512-byte
 * buffer and fed to the ZlibStream, whose output goes straight into the caller's array. The
 * one-argument constructor sets up InitDeflate, so ReadBlock calls DeflateStep; the level
 * constructor uses InitInflate and InflateStep.
 */
using System.IO;

namespace App.Encoding
{
    /// <summary>
    /// Binary reader that passes the underlying stream through zlib
    /// </summary>
    public class ZlibBinaryReader : BinaryReader
    {
        protected int bufferPosition;
        protected byte[] buffer;
        protected bool compressing;
        internal Stream baseStream;
        internal bool endOfStream;

        protected ZlibStream stream = new ZlibStream();
        protected int bufferSize = 512;
        protected byte[] singleByte = new byte[1];

        internal void ResetBuffer()
        {
            bufferPosition = 0;
            buffer = new byte[bufferSize];
        }

        public virtual int BufferPosition
        {
            get { return bufferPosition; }
            set { bufferPosition = value; }
        }

        public virtual long TotalIn
        {
            get { return stream.InputTotal; }
        }

        public virtual long TotalOut
        {
            get { return stream.OutputTotal; }
        }

        public ZlibBinaryReader(Stream input)
            : base(input)
        {
            // Must run before InputBuffer is assigned, or the stream would be given a null array.
            ResetBuffer();
            baseStream = input;
            stream.InitDeflate();
            compressing = false;
            stream.InputBuffer = buffer;
            stream.InputOffset = 0;
            stream.InputAvailable = 0;
        }

        public ZlibBinaryReader(Stream input, int level)
            : base(input)
        {
            ResetBuffer();
            baseStream = input;
            stream.InitInflate(level);
            compressing = true;
            stream.InputBuffer = buffer;
            stream.InputOffset = 0;
            stream.InputAvailable = 0;
        }

        public override int Read()
        {
            if (ReadBlock(singleByte, 0, 1) == -1)
                return -1;
            // Masking keeps the result in 0..255, so a byte value never collides with the -1 end
            // marker.
            return singleByte[0] & 255;
        }

        public int ReadBlock(byte[] target, int offset, int count)
        {
            if (count == 0)
                return 0;

            stream.OutputBuffer = target;
            stream.OutputOffset = offset;
            stream.OutputAvailable = count;

            int result;
            do
            {
                // Refills only once the stream has used every input byte. ReadStream's -1 becomes
                // zero available bytes plus the endOfStream flag.
                if (stream.InputAvailable == 0 && !endOfStream)
                {
                    stream.InputOffset = 0;
                    stream.InputAvailable = ByteUtil.ReadStream(baseStream, buffer, 0, bufferSize);
                    if (stream.InputAvailable == -1)
                    {
                        stream.InputAvailable = 0;
                        endOfStream = true;
                    }
                }

                if (compressing)
                    result = stream.InflateStep(bufferPosition);
                else
                    result = stream.DeflateStep(bufferPosition);

                // A result of -5 after input has run out ends the read with -1. Any code other
                // than 0 or 1 becomes a StorageException carrying the stream's message.
                if (endOfStream && result == -5)
                    return -1;
                if (result != 0 && result != 1)
                    throw new StorageException((compressing ? "de" : "in") + "flating: " + stream.Message);
                if (endOfStream && stream.OutputAvailable == count)
                    return -1;
            }
            while (stream.OutputAvailable == count && result == 0);

            // Returns the bytes produced by this call: with count 100 and 40 output slots left, 60
            // is returned.
            return count - stream.OutputAvailable;
        }

        public long SkipBytes(long count)
        {
            // Skips at most 512 bytes per call and reads them from BaseStream directly, bypassing
            // zlib. For example, count 2000 reads up to 512 bytes and returns ReadStream's count.
            int length = 512;
            if (count < length)
                length = (int)count;

            byte[] skipped = new byte[length];
            return ByteUtil.ReadStream(BaseStream, skipped, 0, skipped.Length);
        }

        public override void Close()
        {
            // Closes only the wrapped stream; the base reader's Close is not called.
            baseStream.Close();
        }
    }
}
