// Stand-in for Unity.IO.Compression (Unity's port of the .NET GZipStream): hands on to System.IO.Compression. As there,
// Read may return fewer bytes than asked for before the end of the data.
using System.IO;

namespace Unity.IO.Compression
{
	public enum CompressionMode { Decompress, Compress }

	public class GZipStream : System.IO.Compression.GZipStream
	{
		public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen = false) : base(stream, (System.IO.Compression.CompressionMode)mode, leaveOpen) { }
	}
}
