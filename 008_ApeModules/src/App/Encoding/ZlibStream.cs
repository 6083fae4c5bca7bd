/*
 * Holds caller-managed input and output buffers, with offsets, remaining counts and running
 * totals, and forwards compression calls to a DeflateState and decompression calls to an
 * InflateState. Each Init method creates a new state. Later calls return -2 while the matching
 * state is absent, and End clears it, so the order is Init, repeated steps, then End. The two
 * internal copy helpers move bytes between the caller's buffers and the inflate state, advancing
 * offsets and totals together.
 */
using System;

namespace App.Encoding
{
	public sealed class ZlibStream
	{
		private const int MaxWindowBits = 15;
		private const int StreamError = -2;
		private const int DefaultCompressionLevel = 6;

		public byte[] InputBuffer;
		public int InputOffset;
		public int InputAvailable;
		public long InputTotal;
		public byte[] OutputBuffer;
		public int OutputOffset;
		public int OutputAvailable;
		public long OutputTotal;
		public string Message;
		internal InflateState innerState;
		internal DeflateState deflateState;
		internal int lastStatus;
		public long Adler;
		internal Adler32 checksum = new Adler32();

		public int InitDeflate()
		{
			return InitDeflateLevel(DefaultCompressionLevel);
		}

		public int InitDeflateLevel(int level)
		{
			deflateState = new DeflateState();
			return deflateState.Initialize(this, level);
		}

		public int DeflateStep(int flush)
		{
			if (deflateState == null)
			{
				return StreamError;
			}
			return deflateState.Deflate(this, flush);
		}

		/// <summary>
		/// The state is dropped whatever status End returns, so calling EndDeflate a second time
		/// yields -2.
		/// </summary>
		public int EndDeflate()
		{
			if (deflateState == null)
			{
				return StreamError;
			}
			int status = deflateState.End(this);
			deflateState = null;
			return status;
		}

		public int DeflateFinish()
		{
			if (deflateState == null)
			{
				return StreamError;
			}
			return deflateState.Finish(this);
		}

		public int DeflateInto(byte[] dictionary, int length)
		{
			if (deflateState == null)
			{
				return StreamError;
			}
			return deflateState.SetDictionary(this, dictionary, length);
		}

		public int InitInflate(int flags)
		{
			innerState = new InflateState();
			return innerState.Initialize(this, flags, MaxWindowBits);
		}

		public int InflateStep(int flush)
		{
			if (innerState == null)
			{
				return StreamError;
			}
			return innerState.Process(this, flush);
		}

		public int EndInflate()
		{
			if (innerState == null)
			{
				return StreamError;
			}
			int status = innerState.End();
			innerState = null;
			return status;
		}

		public int InflateFlush(int level, int strategy)
		{
			if (innerState == null)
			{
				return StreamError;
			}
			return innerState.SetParameters(this, level, strategy);
		}

		public int InflateInto(byte[] dictionary, int length)
		{
			if (innerState == null)
			{
				return StreamError;
			}
			return innerState.SetDictionary(this, dictionary, length);
		}

		internal void CopyPendingOutput()
		{
			// Copies at most OutputAvailable bytes. With 10 pending and 4 free, it copies 4 and
			// leaves 6 starting at the old PendingOffset + 4.
			int length = innerState.PendingCount;
			if (length > OutputAvailable)
			{
				length = OutputAvailable;
			}
			if (length == 0)
			{
				return;
			}
			Array.Copy(innerState.PendingBuffer, innerState.PendingOffset, OutputBuffer, OutputOffset, length);
			OutputOffset += length;
			innerState.PendingOffset += length;
			OutputTotal += length;
			OutputAvailable -= length;
			innerState.PendingCount -= length;
			// PendingOffset goes back to 0 once nothing is pending.
			if (innerState.PendingCount == 0)
			{
				innerState.PendingOffset = 0;
			}
		}

		/// <summary>
		/// Moves min(InputAvailable, size) bytes into buffer at start and returns that count; 0
		/// means nothing was taken.
		/// </summary>
		internal int CopyAvailableInput(byte[] buffer, int start, int size)
		{
			int length = InputAvailable;
			if (length > size)
			{
				length = size;
			}
			if (length == 0)
			{
				return 0;
			}
			InputAvailable -= length;
			// The Adler-32 is updated over these bytes before they are copied, and only when
			// NoHeader is 0.
			if (innerState.NoHeader == 0)
			{
				Adler = checksum.ComputeAdler32(Adler, InputBuffer, InputOffset, length);
			}
			Array.Copy(InputBuffer, InputOffset, buffer, start, length);
			InputOffset += length;
			InputTotal += length;
			return length;
		}

		public void ReleaseBuffers()
		{
			InputBuffer = null;
			OutputBuffer = null;
			Message = null;
			checksum = null;
		}
	}
}
