/*
 * Reads one line of characters from a BinaryReader, dropping every carriage return wherever it
 * appears and stopping after a line feed or at end of stream. Null means there is no reader or
 * nothing is left to read. A blank line yields an empty string, so callers can tell it apart from
 * the end of the stream.
 */
using System.IO;
using System.Text;

namespace Http
{
    /// <summary>
    /// Reads lines from a <see cref="BinaryReader"/>.
    /// </summary>
    internal partial class LineReader
    {
        private static string ReadLine(BinaryReader br)
        {
            if (br == null)
                return null;

            if (-1 == br.PeekChar())
                return null;

            var sb = new StringBuilder();
            while (-1 != br.PeekChar())
            {
                char ch = br.ReadChar();

                if (ch == '\r') continue;
                if (ch == '\n') break;

                sb.Append(ch);
            }

            return sb.ToString();
        }
    }
}
