/*
 * Wraps an output stream so that written bytes pass through a zlib compressor into it, preceded by
 * a fixed gzip header and followed by whatever Close's MakeTrailer adds. SetInnerStream must run
 * first, because it sets the parent stream and the compressor that Write, Flush and Close use.
 * Write emits the header once, on the first non-empty write. It also keeps a running CRC-32 and
 * byte count of the uncompressed input in _copyInfo. Reads pass straight to the parent, and
 * seeking isn't supported.
 */
using System;
using System.IO;

using Talvotra.Ape;
using Core;
using j;

namespace Modules
{
  internal sealed partial class GzipFilter : Core.ModuleStream
  {
    public static string FilterName = @"gzip_filter";


    Stream _parent = null;
    long _position = 0;
    Stream _zlib = null;

    readonly int _level = 0;
    readonly IRequestContext m_Apache;
    WideHash _copyInfo;
    readonly bool _addHeader;
    bool _headerPending = true;

    /// <summary>
    /// Static and shared by every instance, so the change SetInnerStream makes at index 8 stays for
    /// all later filters.
    /// </summary>
    static readonly byte[] _gzipHeader =
      {
        0x1F, 0x8B, // magick_number : unsigned short;
        0x8,        // compression_method : unsigned char;
        0x0,        // flags : unsigned char;
        0x0, 0x0, 0x0, 0x0,   // modification_time : dword;
        0x0,        // extra_flags : unsigned char;
        0x0         // os_type : unsigned char;
      };

    public GzipFilter(int level, bool addHeader, IRequestContext apache)
    {
      m_Apache = apache;
      
      _addHeader = addHeader;
      _level = level;

      m_Apache.Log(ELogLevel.debug, this, String.Format("Initialization ( level = {0},  engine = {1} )", level, @"ZLib"));
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      // An empty write returns before the header check, so it never emits the header.
      if( count == 0 )
        return;

      if( _headerPending )
      {
        _parent.Write(_gzipHeader, 0, _gzipHeader.Length);
        _headerPending = false;
      }

      // High holds the CRC-32 and Low the count of uncompressed bytes; both cover the data before
      // compression.
      _copyInfo.High = Crc32.UpdateCrc(_copyInfo.High, buffer, offset, count);
      _copyInfo.Low += (ulong)count;

      _zlib.Write(buffer, offset, count);
    }

    public override void Close()
    {
      MakeTrailer();
      _parent.Close();
    }

    public override void SetInnerStream(Stream parent)
    {
      if(parent == null)
        throw new ArgumentNullException("parent");

      _parent = parent;

      _zlib = new GzipCompressor(_parent, _level);

      // For levels 0 to 3 the extra-flags byte is set to 4; other levels leave whatever value it
      // already holds.
      if( 4 > _level )
          _gzipHeader[ 8 ] = 4;
      ((GzipCompressor)_zlib).ZStreamOptions = 2;
    }

    public override string ToString()
    {
      return FilterName;
    }

    public override string ModuleName
    {
      get
      {
        return FilterName;
      }
    }

    public override int ModuleVersion
    {
      get
      {
        return 9;
      }
    }

    public override void Flush()
    {
      _parent.Flush();
    }

    /// <summary>
    /// Seek and Length always return 0, and Position only stores what is set; Write doesn't move
    /// it.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin)
    {
      return 0;
    }

    public override void SetLength(long value)
    {
      _parent.SetLength(value);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return _parent.Read(buffer, offset, count);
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
        return false;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return true;
      }
    }

    public override long Length
    {
      get
      {
        return 0;
      }
    }

    public override long Position
    {
      get
      {
        return _position;
      }
      set
      {
        _position = value;
      }
    }
  }
}
