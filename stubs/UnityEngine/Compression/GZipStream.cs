// Stand-in for Unity.IO.Compression (Unity's port of the .NET GZipStream): hands on to System.IO.Compression. Read fills
// the buffer (until full or the end of the data), as the callers rely on.
using System.IO;

namespace Unity.IO.Compression
{
	public enum CompressionMode { Decompress, Compress }

	public class GZipStream : System.IO.Compression.GZipStream
	{
		public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen = false) : base(stream, (System.IO.Compression.CompressionMode)mode, leaveOpen) { }

		public override int Read(byte[] buffer, int offset, int count)
		{
			int total = 0, n;
			while (total < count && (n = base.Read(buffer, offset + total, count - total)) > 0) total += n;
			return total;
		}
	}
}
