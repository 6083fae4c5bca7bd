using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Http
{
    public sealed partial class HashBuilder
    {
        #region public

        /// <summary>
        /// Adds a byte array to be hash calculated.
        /// </summary>
        /// <param name='_buffer'>buffer</param>
        /// <param name='_offset'>start offset</param>
        /// <param name='_check'>bytes count</param>
        /// <returns>md5 combiner that called the function</returns>
        public HashBuilder AppendRange( byte[] _buffer, int _offset, int _check )
        {
            // The range is copied, so later changes to the caller's buffer do not alter the hash.
            // Array.Copy throws on a bad offset or count before any state changes.
            byte[] newbuf = new byte[_check];
            Array.Copy( _buffer, _offset, newbuf, 0, _check );

            array_list.Add( newbuf );
            // The length is kept as a long so that totals above int range do not wrap.
            mq_Length += _check;

            return this;
        }

        /// <summary>
        /// Adds a byte array to be hash calculated.
        /// </summary>
        /// <param name='_inbytes'>buffer</param>
        /// <returns>md5 combiner that called the function</returns>
        public HashBuilder Append3( byte[] _inbytes )
        {
            return AppendRange( _inbytes, 0, _inbytes.Length );
        }

        /// <summary>
        /// Adds a string to be hash calculated.
        /// </summary>
        /// <param name='_instr'>string to add</param>
        /// <param name='_encoding'>encoding to use</param>
        /// <returns>md5 combiner that called the function</returns>
        public HashBuilder AppendEncoded( string _instr, Encoding _encoding )
        {
            // Null and empty strings add nothing, and both hash the same as if they had not been
            // appended.
            if( !String.IsNullOrEmpty( _instr ) )
                Append3( _encoding.GetBytes( _instr ) );

            return this;
        }

        /// <summary>
        /// Adds a string to be hash calculated.
        /// </summary>
        /// <param name='_instr'>string to add</param>
        /// <returns>md5 combiner that called the function</returns>
        public HashBuilder AppendText( string _instr )
        {
            // ASCII turns every non-ASCII character into "?", so distinct strings can give the
            // same hash.
            return AppendEncoded( _instr, Encoding.ASCII );
        }

        /// <summary>
        /// Returns the MD5 hash code of all the calculated data.
        /// </summary>
        public byte[] ComputeHash2()
        {
            // A new MD5 instance is created and not disposed on each call; the appended chunks
            // remain, so repeated calls give the same result until Reset.
            return MD5.Create().ComputeHash( ToArray() );
        }

        /// <summary>
        /// clears sequences
        /// </summary>
        public void Reset()
        {
            // Clears the chunks and the length together so that Length always equals the total of
            // the stored chunks.
            array_list.Clear();
            mq_Length = 0;
        }

        /// <summary>
        /// sequences length
        /// </summary>
        public long Length
        {
            get
            {
                return mq_Length;
            }
        }

        #endregion //public

        #region nonpublic

        /// <summary>
        /// byte sequences list
        /// </summary>
        private readonly List<byte[]> array_list = new List<byte[]>();

        /// <summary>
        /// input data length
        /// </summary>
        private long mq_Length = 0;

        #endregion //nonpublic
    }
}
