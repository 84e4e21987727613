// Stand-in for the LZ4 stream type the game names (LZ4.LZ4Stream with LZ4StreamMode and
// LZ4StreamFlags): a stream of LZ4-compressed chunks. The block codec is the served
// K4os.Compression.LZ4. Chunk layout: raw length (int32), stored length (int32, negative when the
// chunk is stored uncompressed), stored bytes.
using System;
using System.IO;
using System.IO.Compression;
using K4os.Compression.LZ4;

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
    readonly bool compress;
    readonly LZ4Level level;
    readonly byte[] header = new byte[8];
    byte[] buffer;
    int bufferLength;
    int bufferPosition;
    bool disposed;

    public LZ4Stream(Stream innerStream, LZ4StreamMode mode, LZ4StreamFlags flags = LZ4StreamFlags.Default, int blockSize = DefaultBlockSize)
    {
      inner = innerStream ?? throw new ArgumentNullException(nameof(innerStream));
      compress = mode == LZ4StreamMode.Compress;
      level = (flags & LZ4StreamFlags.HighCompression) != 0 ? LZ4Level.L09_HC : LZ4Level.L00_FAST;
      buffer = new byte[compress ? Math.Max(blockSize, 1024) : 0];
    }

    public LZ4Stream(Stream innerStream, CompressionMode mode, LZ4StreamFlags flags = LZ4StreamFlags.Default, int blockSize = DefaultBlockSize)
      : this(innerStream, mode == CompressionMode.Compress ? LZ4StreamMode.Compress : LZ4StreamMode.Decompress, flags, blockSize)
    {
    }

    public override bool CanRead => !disposed && !compress;
    public override bool CanWrite => !disposed && compress;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    public override void Write(byte[] data, int offset, int count)
    {
      if (!CanWrite) throw new NotSupportedException();
      while (count > 0)
      {
        int n = Math.Min(count, buffer.Length - bufferLength);
        Buffer.BlockCopy(data, offset, buffer, bufferLength, n);
        bufferLength += n;
        offset += n;
        count -= n;
        if (bufferLength == buffer.Length) WriteChunk();
      }
    }

    /// <summary>Writes the buffered bytes out as a chunk, so the inner stream holds all that was written.</summary>
    public override void Flush()
    {
      if (compress && !disposed && bufferLength > 0)
      {
        WriteChunk();
        inner.Flush();
      }
    }

    void WriteChunk()
    {
      var encoded = new byte[LZ4Codec.MaximumOutputSize(bufferLength)];
      int encodedLength = LZ4Codec.Encode(buffer, 0, bufferLength, encoded, 0, encoded.Length, level);
      bool stored = encodedLength <= 0 || encodedLength >= bufferLength;
      WriteInt(header, 0, bufferLength);
      WriteInt(header, 4, stored ? -bufferLength : encodedLength);
      inner.Write(header, 0, 8);
      if (stored) inner.Write(buffer, 0, bufferLength);
      else inner.Write(encoded, 0, encodedLength);
      bufferLength = 0;
    }

    /// <summary>Fills as much of the request as the stream holds, across chunks; 0 at its end.</summary>
    public override int Read(byte[] data, int offset, int count)
    {
      if (!CanRead) throw new NotSupportedException();
      int total = 0;
      while (count > 0)
      {
        if (bufferPosition == bufferLength && !ReadChunk()) break;
        int n = Math.Min(count, bufferLength - bufferPosition);
        Buffer.BlockCopy(buffer, bufferPosition, data, offset, n);
        bufferPosition += n;
        offset += n;
        count -= n;
        total += n;
      }
      return total;
    }

    bool ReadChunk()
    {
      int got = ReadFully(header, 8);
      if (got == 0) return false;
      if (got < 8) throw new EndOfStreamException("LZ4 chunk header cut short.");
      int rawLength = ReadInt(header, 0);
      int storedLength = ReadInt(header, 4);
      bool stored = storedLength < 0;
      if (stored) storedLength = -storedLength;
      if (rawLength < 0 || (stored && storedLength != rawLength)) throw new InvalidDataException("Bad LZ4 chunk header.");
      var chunk = new byte[storedLength];
      if (ReadFully(chunk, storedLength) < storedLength) throw new EndOfStreamException("LZ4 chunk cut short.");
      if (buffer.Length < rawLength) buffer = new byte[rawLength];
      if (stored) Buffer.BlockCopy(chunk, 0, buffer, 0, rawLength);
      else if (LZ4Codec.Decode(chunk, 0, storedLength, buffer, 0, rawLength) != rawLength) throw new InvalidDataException("Bad LZ4 chunk.");
      bufferLength = rawLength;
      bufferPosition = 0;
      return true;
    }

    int ReadFully(byte[] target, int count)
    {
      int total = 0;
      while (total < count)
      {
        int n = inner.Read(target, total, count - total);
        if (n <= 0) break;
        total += n;
      }
      return total;
    }

    static void WriteInt(byte[] target, int at, int value)
    {
      for (int i = 0; i < 4; i++) target[at + i] = (byte) (value >> (8 * i));
    }

    static int ReadInt(byte[] source, int at)
    {
      return source[at] | source[at + 1] << 8 | source[at + 2] << 16 | source[at + 3] << 24;
    }

    /// <summary>Writes what is still buffered, then closes the inner stream.</summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && !disposed)
      {
        if (compress && bufferLength > 0) WriteChunk();
        disposed = true;
        inner.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
