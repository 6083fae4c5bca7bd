using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Http
{
    internal partial class LineReader
    {
        /// <summary>
        /// HTTP chunked transfer coding: the data in chunks of at most chunkSize bytes, each
        /// preceded by its hexadecimal size line, then the last (zero) chunk.
        /// </summary>
        public static byte[] EncodeChunked(byte[] data, int chunkSize)
        {
            var output = new MemoryStream();
            for (int offset = 0; offset < data.Length; offset += chunkSize)
            {
                int count = Math.Min(chunkSize, data.Length - offset);
                byte[] size = Encoding.ASCII.GetBytes(count.ToString("X", CultureInfo.InvariantCulture) + "\r\n");
                output.Write(size, 0, size.Length);
                output.Write(data, offset, count);
                output.Write(HttpResponses.NewLineBytes, 0, 2);
            }
            byte[] last = Encoding.ASCII.GetBytes("0\r\n\r\n");
            output.Write(last, 0, last.Length);
            return output.ToArray();
        }

        /// <summary>
        /// Decodes chunked transfer coding: the data of all chunks up to the last (zero) chunk.
        /// </summary>
        public static byte[] DecodeChunked(byte[] data)
        {
            var output = new MemoryStream();
            var reader = new BinaryReader(new MemoryStream(data), Encoding.ASCII);
            string line;
            while ((line = ReadLine(reader)) != null)
            {
                int extension = line.IndexOf(';');
                if (extension >= 0) line = line.Substring(0, extension);
                int size;
                if (!int.TryParse(line.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out size) || size == 0) break;
                output.Write(reader.ReadBytes(size), 0, size);
                ReadLine(reader);
            }
            return output.ToArray();
        }
    }
}
