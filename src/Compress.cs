/*
 * Packs named byte blobs into one gzip stream and unpacks them again, either into a dictionary or
 * into files under a directory. Each entry is an Int32 count of name characters, then each
 * character as two BitConverter bytes, then an Int32 content length, then the content bytes.
 * Entries follow each other with no header or entry count. The public methods open a file or
 * memory stream, wrap it in a GZipStream, and then either write each entry with CompressMemory or
 * CompressFile, or call DecompressMemory or DecompressFile in a loop until it returns false. A
 * four-byte name length that cannot be read in full marks the end.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using Unity.IO.Compression;

public class Compress
{
	/// <summary>
	/// Read may return fewer bytes than asked for before the end of the stream, so this reads
	/// until count bytes are in or the stream ends, and returns how many came.
	/// </summary>
	private static int ReadFully(GZipStream zipStream, byte[] buffer, int count)
	{
		int total = 0, n;
		// Example: with count 4, a first Read of 3 and a second of 1 give total 4. If the second
		// Read returns 0, the loop stops and 3 is returned.
		while (total < count && (n = zipStream.Read(buffer, total, count - total)) > 0)
		{
			total += n;
		}
		return total;
	}

	/// <summary>
	/// Returns false only when the name length cannot be read in full, which callers treat as the
	/// end of the stream. An entry whose path resolves outside sDir is still read past and returns
	/// true, so the loop moves on to the next entry.
	/// </summary>
	private static bool DecompressFile(string sDir, GZipStream zipStream)
	{
		//Decompress file name
		byte[] bytes = new byte[sizeof(Int32)];
		int Readed = ReadFully(zipStream, bytes, sizeof(Int32));
		if (Readed < sizeof(Int32))
		{
			return false;
		}
		// The length counts UTF-16 chars, not bytes: the name "a/b" has length 3 and takes 6
		// bytes.
		int iNameLen = BitConverter.ToInt32(bytes, 0);
		bytes = new byte[sizeof(Char)];
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for (int i = 0; i < iNameLen; i++)
		{
			ReadFully(zipStream, bytes, sizeof(Char));
			char c = BitConverter.ToChar(bytes, 0);
			sb.Append(c);
		}
		string sRelativePath = sb.ToString();
		//Decompress file content
		bytes = new byte[sizeof(Int32)];
		ReadFully(zipStream, bytes, sizeof(Int32));
		int iFileLen = BitConverter.ToInt32(bytes, 0);
		bytes = new byte[iFileLen];
		ReadFully(zipStream, bytes, bytes.Length);
		// A null or empty sDir means the current working directory.
		string baseDir = Path.GetFullPath(string.IsNullOrEmpty(sDir) ? "." : sDir);
		// The trailing separator stops the prefix check below from accepting a sibling folder such
		// as "out2" when the base is "out".
		string basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
		// GetFullPath folds ".." segments, so "../x" under /data/out becomes /data/x and fails the
		// prefix check.
		string file = Path.GetFullPath(Path.Combine(baseDir, sRelativePath));
		if (!file.StartsWith(basePrefix, StringComparison.Ordinal))
		{
			//Skip entries that would land outside the target directory
			return true;
		}
		// Missing parent folders are created, so entries with subpaths such as "a/b/c.bin" can be
		// written.
		string dir = Path.GetDirectoryName(file);
		if (!Directory.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}
		// FileMode.Create overwrites any existing file with the same name.
		using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
		{
			fs.Write(bytes, 0, iFileLen);
		}
		return true;
	}

	/// <summary>
	/// Uses the same entry layout as DecompressFile but keeps the name and content in memory. At
	/// the end of the stream both outs are null and it returns false.
	/// </summary>
	private static bool DecompressMemory(out string name, out byte[] data, GZipStream zipStream)
	{
		byte[] bytes = new byte[sizeof(Int32)];
		int Readed = ReadFully(zipStream, bytes, sizeof(Int32));
		if (Readed < sizeof(Int32))
		{
			name = null;
			data = null;
			return false;
		}
		int iNameLen = BitConverter.ToInt32(bytes, 0);
		bytes = new byte[sizeof(Char)];
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for (int i = 0; i < iNameLen; i++)
		{
			ReadFully(zipStream, bytes, sizeof(Char));
			char c = BitConverter.ToChar(bytes, 0);
			sb.Append(c);
		}
		name = sb.ToString();
		//Decompress file content
		bytes = new byte[sizeof(Int32)];
		ReadFully(zipStream, bytes, sizeof(Int32));
		int iFileLen = BitConverter.ToInt32(bytes, 0);
		data = new byte[iFileLen];
		ReadFully(zipStream, data, data.Length);
		return true;
	}

	/// <summary>
	/// The stored name is the path exactly as given, and the content is read from that same path. A
	/// relative path therefore resolves against the current directory, and DecompressToDirectory
	/// later recreates it under sDir.
	/// </summary>
	private static void CompressFile(string sRelativePath, GZipStream zipStream, ProgressDelegate progress)
	{
		//Compress file name
		char[] charName = sRelativePath.ToCharArray();
		zipStream.Write(BitConverter.GetBytes(charName.Length), 0, sizeof(Int32));
		foreach (char c in charName)
		{
			zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(Char));
		}
		//Compress file content
		byte[] bytes = File.ReadAllBytes(sRelativePath);
		zipStream.Write(BitConverter.GetBytes(bytes.Length), 0, sizeof(int));
		zipStream.Write(bytes, 0, bytes.Length);
		// The callback fires once per entry, after that entry is written.
		if (progress != null)
		{
			progress();
		}
	}

	/// <summary>
	/// Uses the same layout as CompressFile but takes the content from data instead of from disk.
	/// </summary>
	private static void CompressMemory(string sRelativePath, byte[] data, GZipStream zipStream, ProgressDelegate progress)
	{
		//Compress file name
		char[] charName = sRelativePath.ToCharArray();
		zipStream.Write(BitConverter.GetBytes(charName.Length), 0, sizeof(Int32));
		foreach (char c in charName)
		{
			zipStream.Write(BitConverter.GetBytes(c), 0, sizeof(Char));
		}
		//Compress file content
		zipStream.Write(BitConverter.GetBytes(data.Length), 0, sizeof(int));
		zipStream.Write(data, 0, data.Length);
		if (progress != null)
		{
			progress();
		}
	}

	public static void CompressFromMemory(Dictionary<string, byte[]> datas, string compressedFile, ProgressDelegate progress = null)
	{
		using (FileStream fs = new FileStream(compressedFile, FileMode.Create, FileAccess.Write, FileShare.None))
		{
			using (GZipStream zipStream = new GZipStream(fs, CompressionMode.Compress, false))
			{
				// Entries are written in the dictionary's enumeration order.
				foreach (KeyValuePair<string, byte[]> data in datas)
				{
					CompressMemory(data.Key, data.Value, zipStream, progress);
				}
			}
		}
	}

	public static byte[] CompressFromMemory(Dictionary<string, byte[]> datas, ProgressDelegate progress = null)
	{
		MemoryStream source = new MemoryStream();
		// The GZipStream must be disposed before ToArray so that its final block is flushed into
		// source. MemoryStream.ToArray still works after the stream has been closed.
		using (GZipStream zipStream = new GZipStream(source, CompressionMode.Compress, false))
		{
			foreach (KeyValuePair<string, byte[]> data in datas)
			{
				CompressMemory(data.Key, data.Value, zipStream, progress);
			}
		}

		return source.ToArray();
	}

	public static void CompressFromFiles(string[] files, string compressedFile, ProgressDelegate progress = null)
	{
		using (FileStream fs = new FileStream(compressedFile, FileMode.Create, FileAccess.Write, FileShare.None))
		{
			using (GZipStream zipStream = new GZipStream(fs, CompressionMode.Compress, false))
			{
				foreach (string f in files)
				{
					CompressFile(f, zipStream, progress);
				}
			}
		}
	}

	/// <summary>
	/// Dictionary.Add throws if the archive holds two entries with the same name.
	/// </summary>
	public static Dictionary<string, byte[]> DecompressToMemory(string compressedFile)
	{
		Dictionary<string, byte[]> datas = new Dictionary<string, byte[]>();
		using (FileStream fs = new FileStream(compressedFile, FileMode.Open, FileAccess.Read, FileShare.None))
		{
			using (GZipStream zipStream = new GZipStream(fs, CompressionMode.Decompress, true))
			{
				string name;
				byte[] data;
				while (DecompressMemory(out name, out data, zipStream))
				{
					datas.Add(name, data);
				}
			}
		}

		return datas;
	}

	public static void DecompressToDirectory(string sCompressedFile, string sDir)
	{
		using (FileStream fs = new FileStream(sCompressedFile, FileMode.Open, FileAccess.Read, FileShare.None))
		{
			using (GZipStream zipStream = new GZipStream(fs, CompressionMode.Decompress, true))
			{
				// All the work happens in DecompressFile; the loop ends when it reports the end of
				// the stream.
				while (DecompressFile(sDir, zipStream))
				{
				}
			}
		}
	}

	/// <summary>
	/// Works like the file overload but reads the archive from a byte array, such as one returned
	/// by CompressFromMemory.
	/// </summary>
	public static void DecompressToDirectory(byte[] data, string sDir)
	{
		using (MemoryStream ms = new MemoryStream(data))
		{
			using (GZipStream zipStream = new GZipStream(ms, CompressionMode.Decompress, true))
			{
				while (DecompressFile(sDir, zipStream))
				{
				}
			}
		}
	}

	/// <summary>
	/// Takes no arguments and is called once per entry, so callers track progress by counting
	/// calls.
	/// </summary>
	public delegate void ProgressDelegate();
}
