/*
 * Wraps a response stream and counts the bytes written through it, while reads, flushes, closing
 * and length changes go straight to the wrapped stream. SetInnerStream must be called before any
 * of these, because each uses the wrapped stream without a check. LogIoEntry installs it over
 * Response.Filter at request start and reads Written at request end.
 */
using System.IO;
using Core;

namespace Modules
{
	internal sealed class CountingStream : Core.ModuleStream
	{
		#region Fields
		private Stream _wraped;
		private long _written;
		private long _offset;
		private readonly IRequestContext _request;
		#endregion

		#region Constructor
		public CountingStream(IRequestContext r)
		{
			_request = r;
		}
		#endregion

		/// <summary>
		/// Bytes written through the stream.
		/// </summary>
		public long Written
		{
			get { return _written; }
			set { _written = value; }
		}

		#region Overrides
		public override string ToString()
		{
			return LogIoModule.ModuleName;
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			// The count is added before forwarding, so it reflects the bytes handed in. For
			// example, writes of 100, 200 and 50 bytes give Written 350.
			_written += count;
			_wraped.Write(buffer, offset, count);
		}

		public override void Close()
		{
			_wraped.Close();
		}

		public override void Flush()
		{
			_wraped.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return 0;
		}

		public override void SetLength(long value)
		{
			_wraped.SetLength(value);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return _wraped.Read(buffer, offset, count);
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override long Length
		{
			get { return 0; }
		}

		public override long Position
		{
			get
			{
				return _offset;
			}
			set
			{
				_offset = value;
			}
		}

		public override void SetInnerStream(Stream stream)
		{
			_wraped = stream;
		}

		public override string ModuleName
		{
			get { return LogIoModule.ModuleName; }
		}

		public override int ModuleVersion
		{
			get
			{
				return 10;
			}
		}
		#endregion
	}
}
