// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture, Sprite and ScreenCapture (engine not available here):
// textures hold their pixels and encode real PNG files; nothing is rendered, so what is read from a screen is black.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, DXT1 = 10 }

	public class Texture : Object { public int width = 4, height = 4; }

	public class Texture2D : Texture
	{
		public readonly TextureFormat format;
		Color[] pixels;

		public Texture2D() : this(4, 4) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width; this.height = height; format = textureFormat;
			pixels = new Color[width * height];
		}

		public Color[] GetPixels() => (Color[])pixels.Clone();
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
			return block;
		}
		public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);
		// Copies from the active render target, where nothing is drawn: the region becomes black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height && destY + j < height; j++)
				for (int i = 0; i < (int)source.width && destX + i < width; i++) pixels[(destY + j) * width + destX + i] = Color.black;
		}
		public void Apply() { } // uploads to the graphics card in Unity; there is none here
		public byte[] EncodeToPNG() => Png.Encode(width, height, pixels, format != TextureFormat.RGB24);
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture = new Texture2D();
		public Rect rect = new Rect(0, 0, 4, 4);
	}

	public static class ScreenCapture
	{
		// A relative path is saved under persistentDataPath, as on the phone.
		public static void CaptureScreenshot(string filename)
		{
			var shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), shot.EncodeToPNG());
		}
	}

	// PNG file writing (signature, IHDR, zlib IDAT of unfiltered rows top to bottom, IEND) and the CRC-32 it uses.
	static class Png
	{
		static readonly uint[] table = new uint[256];
		static Png() { for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; table[n] = c; } }

		internal static uint Crc(byte[] data, int start = 0)
		{
			uint c = 0xFFFFFFFF;
			for (int i = start; i < data.Length; i++) c = table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFF;
		}

		internal static byte[] Encode(int width, int height, Color[] pixels, bool alpha)
		{
			int channels = alpha ? 4 : 3, at = 0;
			var rows = new byte[height * (1 + width * channels)];
			for (int y = height - 1; y >= 0; y--)
			{
				rows[at++] = 0;
				for (int x = 0; x < width; x++)
				{
					var p = pixels[y * width + x];
					rows[at++] = Byte(p.r); rows[at++] = Byte(p.g); rows[at++] = Byte(p.b);
					if (alpha) rows[at++] = Byte(p.a);
				}
			}
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true)) z.Write(rows);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var header = new byte[13];
			Put(header, 0, width); Put(header, 4, height);
			header[8] = 8; header[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte Byte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
		static void Put(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			var chunk = new byte[data.Length + 8];
			Put(chunk, 0, data.Length);
			for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
			data.CopyTo(chunk, 8);
			var crc = new byte[4];
			Put(crc, 0, (int)Crc(chunk, 4));
			s.Write(chunk); s.Write(crc);
		}
	}
}
