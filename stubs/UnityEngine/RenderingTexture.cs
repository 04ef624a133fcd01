// Stand-in for UnityEngine's textures and image conversion (headless: a kept pixel buffer; EncodeToPNG writes a real PNG of it).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public int depth { get; set; }
		public int antiAliasing { get; set; } = 1;
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}
	}

	public class Texture2D : Texture
	{
		private Color[] buffer;

		public TextureFormat format { get; private set; }

		// For blank placeholder textures.
		private Texture2D()
			: this(2, 2)
		{
		}

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			// mipChain is ignored and no mip levels exist; in Unity it decides whether the texture
			// has a mipmap chain.
			format = textureFormat;
		}

		private Color[] Pixels
		{
			get
			{
				if (buffer == null || buffer.Length != width * height)
				{
					buffer = new Color[Math.Max(0, width * height)];
				}
				return buffer;
			}
		}

		public Color GetPixel(int x, int y)
		{
			if (width <= 0 || height <= 0)
			{
				return Color.clear;
			}
			// Out-of-range coordinates are clamped to the edge, here and so also in
			// GetPixelBilinear; Unity clamps or repeats them by the texture's wrap mode, which
			// defaults to repeat.
			return Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
		}

		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * width - 0.5f, fy = v * height - 0.5f;
			int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
			float tx = fx - x, ty = fy - y;
			var bottom = Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx);
			var top = Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx);
			return Color.Lerp(bottom, top, ty);
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != Pixels.Length)
			{
				throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture");
			}
			Array.Copy(colors, Pixels, colors.Length);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height || colors == null || colors.Length < blockWidth * blockHeight)
			{
				throw new ArgumentException("Texture2D.SetPixels: block is out of the texture or the array is too small");
			}
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(colors, j * blockWidth, Pixels, (y + j) * width + x, blockWidth);
			}
		}

		// Nothing is drawn, so the screen (or active render texture) holds only the black clear colour. As the engine does,
		// only the part of the source on the screen (or active render texture) is read, and only what lands on the texture.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			var target = RenderTexture.active;
			double left = Math.Max(source.xMin, 0f), right = Math.Min(source.xMax, target != null ? target.width : Screen.width);
			double bottom = Math.Max(source.yMin, 0f), top = Math.Min(source.yMax, target != null ? target.height : Screen.height);
			double x0 = Math.Max(destX + left - source.xMin, 0), x1 = Math.Min(destX + right - source.xMin, width);
			double y0 = Math.Max(destY + bottom - source.yMin, 0), y1 = Math.Min(destY + top - source.yMin, height);
			if (!(right > left && top > bottom && x1 > x0 && y1 > y0))
			{
				return;
			}
			for (int y = (int)y0; y < y1; y++)
			{
				for (int x = (int)x0; x < x1; x++)
				{
					Pixels[y * width + x] = Color.black;
				}
			}
		}

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			buffer = null;
			return true;
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
		}

		internal void LoadSize(int w, int h)
		{
			Resize(w, h);
			format = TextureFormat.RGBA32;
		}
	}

	public static class ImageConversion
	{
		// The pixels are not decoded; a PNG's size is taken from its header, other images leave the texture as it is.
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
		{
			if (data == null || data.Length == 0)
			{
				return false;
			}
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				tex.LoadSize(BigEndian(data, 16), BigEndian(data, 20));
			}
			// Any non-empty data counts as loaded, even bytes that are no image; Unity's LoadImage
			// returns false for data it cannot decode.
			return true;
		}

		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			int w = tex.width, h = tex.height;
			var px = tex.GetPixels();
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				// PNG rows run top to bottom; texture rows bottom to top.
				for (int y = h - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < w; x++)
					{
						var c = px[y * w + x];
						z.WriteByte(Byte(c.r));
						z.WriteByte(Byte(c.g));
						z.WriteByte(Byte(c.b));
						z.WriteByte(Byte(c.a));
					}
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			var ihdr = new byte[13];
			PutBigEndian(ihdr, 0, w);
			PutBigEndian(ihdr, 4, h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static byte Byte(float v)
		{
			return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
		}

		private static int BigEndian(byte[] b, int i)
		{
			return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
		}

		private static void PutBigEndian(byte[] b, int i, int v)
		{
			b[i] = (byte)(v >> 24);
			b[i + 1] = (byte)(v >> 16);
			b[i + 2] = (byte)(v >> 8);
			b[i + 3] = (byte)v;
		}

		private static void Chunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			PutBigEndian(head, 0, data.Length);
			for (int i = 0; i < 4; i++)
			{
				head[4 + i] = (byte)type[i];
			}
			var crcInput = new byte[4 + data.Length];
			Array.Copy(head, 4, crcInput, 0, 4);
			Array.Copy(data, 0, crcInput, 4, data.Length);
			var crc = new byte[4];
			PutBigEndian(crc, 0, (int)Crc32.Compute(crcInput));
			s.Write(head);
			s.Write(data);
			s.Write(crc);
		}
	}

	internal static class Crc32
	{
		private static readonly uint[] table = Build();

		private static uint[] Build()
		{
			var t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				t[n] = c;
			}
			return t;
		}

		public static uint Compute(byte[] data)
		{
			uint c = 0xFFFFFFFFu;
			foreach (var b in data)
			{
				c = table[(c ^ b) & 0xFF] ^ (c >> 8);
			}
			return c ^ 0xFFFFFFFFu;
		}
	}
}
