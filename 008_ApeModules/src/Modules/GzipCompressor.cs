using System.IO;
using System.IO.Compression;

namespace j
{
  /// <summary>
  /// The deflate body of the gzip filter, handed on to System.IO.Compression; the parent stays open
  /// for the trailer.
  /// </summary>
  internal sealed class GzipCompressor : DeflateStream
  {
    public GzipCompressor(Stream parent, int level)
      : base(parent, level == 0 ? CompressionLevel.NoCompression : level < 4 ? CompressionLevel.Fastest : CompressionLevel.Optimal, true)
    {
    }

    public int ZStreamOptions { get; set; }
  }
}

namespace Modules
{
  internal sealed partial class GzipFilter
  {
    /// <summary>
    /// Ends the deflate body, then the gzip trailer: CRC-32 and input size (mod 2^32), little-endian.
    /// </summary>
    private void MakeTrailer()
    {
      if (_headerPending) return;
      _zlib.Close();
      uint crc = (uint)_copyInfo.High, size = (uint)_copyInfo.Low;
      byte[] trailer = { (byte)crc, (byte)(crc >> 8), (byte)(crc >> 16), (byte)(crc >> 24), (byte)size, (byte)(size >> 8), (byte)(size >> 16), (byte)(size >> 24) };
      _parent.Write(trailer, 0, trailer.Length);
      _headerPending = true; // a second Close writes no second trailer
    }
  }
}
