using System.Text;
using System.IO;

namespace App.Encoding
{
    /// <summary>
    /// CLR/JVM compatibility functions
    /// </summary>
    public class ByteUtil
    {
        #region public

        /// <summary>
        /// converts int64 to int64
        /// </summary>
        /// <param name="value">int64 value</param>
        /// <returns>int64 value</returns>
        static public long ToInt64( long value )
        {
            return value;
        }

        /// <summary>
        /// converts uint64 to uint64
        /// </summary>
        /// <param name="value">uint64 value</param>
        /// <returns>uint64 value</returns>
        static public ulong ToUInt64( ulong value )
        {
            return value;
        }

        /// <summary>
        /// converts single to single
        /// </summary>
        /// <param name="value">single value</param>
        /// <returns>single value</returns>
        static public float ToSingle( float value )
        {
            return value;
        }

        /// <summary>
        /// converts double to double
        /// <param name="value">double value</param>
        /// <returns>double value</returns>
        /// </summary>
        static public double ToDouble( double value )
        {
            return value;
        }

        /// <summary>
        /// performs right shift operation for 32 bit values
        /// </summary>
        /// <param name="value">value to shift</param>
        /// <param name="count">shifts count</param>
        /// <returns>shift result</returns>
        static public int ShiftRightInt( int value, int count )
        {
            // Casting to uint makes the shift logical, filling with zeros like Java's >>>. For
            // example, -8 shifted by 1 gives 2147483644 instead of -4.
            return (int)( (uint)value >> count );
        }

        /// <summary>
        /// performs right shift operation for 32 bit values
        /// </summary>
        /// <param name="value">value to shift</param>
        /// <param name="count">shifts count</param>
        /// <returns>shift result</returns>
        static public int ShiftRightIntByLong( int value, long count )
        {
            // Truncating count to int is harmless, since C# uses only the low five bits of a
            // 32-bit shift count.
            return ByteUtil.ShiftRightInt( value, (int)count );
        }

        /// <summary>
        /// performs right shift operation for 64 bit values
        /// </summary>
        /// <param name="value">value to shift</param>
        /// <param name="count">shifts count</param>
        /// <returns>shift result</returns>
        static public long ShiftRight( long value, int count )
        {
            // Logical 64-bit shift; C# uses only the low six bits of count.
            return (long)( (ulong)value >> count );
        }

        /// <summary>
        /// performs right shift operation for 64 bit values
        /// </summary>
        /// <param name="value">value to shift</param>
        /// <param name="count">shifts count</param>
        /// <returns>shift result</returns>
        static public long ShiftRightByLong( long value, long count )
        {
            return ByteUtil.ShiftRight( value, (int)count );
        }

        /// <summary>
        /// performs i/o read operation
        /// </summary>
        /// <param name='_stream'>stream to read from</param>
        /// <param name='_buffer'>buffer to put result to</param>
        /// <param name='_offset'>buffer offset</param>
        /// <param name='_count'>number of bytes to read</param>
        /// <returns>number of bytes actually read</returns>
        static public int ReadStream( Stream _stream, byte[] _buffer, int _offset, int _count )
        {
            // An empty buffer returns 0 before anything is read, so callers must tell 0 apart from
            // the -1 used for end of stream.
            if( _buffer.Length == 0 )
                return 0;

            // The scratch buffer has the same length as the target, so _offset and _count are
            // checked against it exactly as they would be against _buffer.
            byte[] buffer = new byte[_buffer.Length];

            int result = _stream.Read( buffer, _offset, _count );

            // End of stream is reported as -1, the Java convention, instead of the 0 returned by
            // .NET.
            if( result == 0 )
                return -1;

            // Only the bytes actually read are copied, at the same offsets, so the rest of _buffer
            // is left untouched.
            for( int i = _offset; i < _offset + result; i++ )
                _buffer[i] = buffer[i];

            return result;
        }

        /// <summary>
        /// performs TextReader read operation
        /// </summary>
        /// <param name='_stream'>stream to read from</param>
        /// <param name='_buffer'>buffer to put result to</param>
        /// <param name='_offset'>buffer offset</param>
        /// <param name='_count'>number of bytes to read</param>
        /// <returns>number of bytes actually read</returns>
        static public int ReadText( TextReader _stream, byte[] _buffer, int _offset, int _count )
        {
            if( _buffer.Length == 0 )
                return 0;

            char[] buffer = new char[_buffer.Length];

            // Counts are measured in chars rather than bytes.
            int result = _stream.Read( buffer, _offset, _count );

            if( result == 0 )
                return -1;

            for( int i = _offset; i < _offset + result; i++ )
                _buffer[i] = (byte)buffer[i];

            return result;
        }

        /// <summary>
        /// performs string to byte array conversion operation
        /// </summary>
        /// <param name='_string'>string to convert</param>
        /// <returns>converted array</returns>
        static public byte[] GetUtf8Bytes( string _string )
        {
            // Throws on a null string, as Encoding.GetBytes does.
            return System.Text.Encoding.UTF8.GetBytes( _string );
        }

        /// <summary>
        /// performs byte array to char array conversion operation
        /// </summary>
        /// <param name='_bytes'>byte array</param>
        /// <returns>char array producted from <code>_bytes</code></returns>
        static public char[] GetUtf8Chars( byte[] _bytes )
        {
            return System.Text.Encoding.UTF8.GetChars( _bytes );
        }

        #endregion //public
    }
}
