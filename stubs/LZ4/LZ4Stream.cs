// Stand-in for the LZ4 stream type the game names (LZ4.LZ4Stream with LZ4StreamMode and
// LZ4StreamFlags): a thin adapter over the served K4os.Compression.LZ4.Streams, which writes and
// reads the LZ4 frame format. Flush closes the frame written so far, so the inner stream holds all
// that was written (the game reads it back before disposing); the next write opens a new frame, and
// the reader reads the frames one after another.
using System;
using System.IO;
using System.IO.Compression;
using K4os.Compression.LZ4;
using K4os.Compression.LZ4.Streams;

namespace LZ4
{
  public enum LZ4StreamMode
  {
    Compress,
    Decompress
  }

  [Flags]
  public enum LZ4StreamFlags
  {
    Default = 0,
    HighCompression = 1
  }

  public class LZ4Stream : Stream
  {
    const int DefaultBlockSize = 1024 * 1024;

    readonly Stream inner;
    readonly LZ4EncoderSettings settings;
    readonly Stream decoder;
    Stream encoder;
    bool disposed;

    public LZ4Stream(Stream innerStream, LZ4StreamMode mode, LZ4StreamFlags flags = LZ4StreamFlags.Default, int blockSize = DefaultBlockSize)
    {
      inner = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
      if (mode == LZ4StreamMode.Decompress)
      {
        decoder = K4os.Compression.LZ4.Streams.LZ4Stream.Decode(inner, 0, true);
        return;
      }
      settings = new LZ4EncoderSettings
      {
        BlockSize = blockSize,
        CompressionLevel = (flags & LZ4StreamFlags.HighCompression) != 0 ? LZ4Level.L09_HC : LZ4Level.L00_FAST
      };
    }

    public LZ4Stream(Stream innerStream, CompressionMode mode, LZ4StreamFlags flags = LZ4StreamFlags.Default, int blockSize = DefaultBlockSize)
      : this(innerStream, mode == CompressionMode.Compress ? LZ4StreamMode.Compress : LZ4StreamMode.Decompress, flags, blockSize)
    {
    }

    public override bool CanRead => !disposed && decoder != null;
    public override bool CanWrite => !disposed && decoder == null;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    public override void Write(byte[] data, int offset, int count)
    {
      if (!CanWrite) throw new NotSupportedException();
      if (encoder == null) encoder = K4os.Compression.LZ4.Streams.LZ4Stream.Encode(inner, settings, true);
      encoder.Write(data, offset, count);
    }

    /// <summary>Fills as much of the request as the stream holds; 0 at its end.</summary>
    public override int Read(byte[] data, int offset, int count)
    {
      if (!CanRead) throw new NotSupportedException();
      return decoder.Read(data, offset, count);
    }

    /// <summary>Closes the frame written so far into the inner stream.</summary>
    public override void Flush()
    {
      if (encoder == null) return;
      encoder.Dispose();
      encoder = null;
      inner.Flush();
    }

    /// <summary>Closes what is still being written, then the inner stream.</summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && !disposed)
      {
        encoder?.Dispose();
        decoder?.Dispose();
        disposed = true;
        inner.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
