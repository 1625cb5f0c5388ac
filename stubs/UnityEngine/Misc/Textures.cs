using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	// Textures and sprites of the engine stand-in: sizes and pixels are kept; images are not decoded
	// (LoadImage reads only a PNG's or JPEG's real size from its header).
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
	public enum SpriteMeshType { FullRect, Tight }

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;
		public float mipMapBias;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format { get; private set; }
		public int mipmapCount { get; private set; }

		public Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Resize(width, height, textureFormat, mipChain); }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

		public bool Resize(int w, int h) { return Resize(w, h, format, mipmapCount > 1); }
		public bool Resize(int w, int h, TextureFormat f, bool mipChain)
		{
			width = w; height = h; format = f;
			mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) : 1;
			pixels = new Color[w * h];
			return true;
		}
		/// <summary>
		/// Coordinates outside the texture always clamp to the edge here, whatever wrapMode says;
		/// Unity clamps or repeats them by the wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] c) { Array.Copy(c, pixels, Math.Min(c.Length, pixels.Length)); }
		public Color32[] GetPixels32() { return Array.ConvertAll(pixels, c => (Color32)c); }
		// Raw pixel bytes of the texture's format (only RGBA32's are read into pixels); too few throw.
		public void LoadRawTextureData(byte[] data)
		{
			int bpp = format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.BGRA32 ? 4 : 2;
			int need = 0;
			for (int i = 0, w = width, h = height; i < mipmapCount; i++, w = Math.Max(1, w / 2), h = Math.Max(1, h / 2)) need += w * h * bpp;
			if (data.Length < need) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
			// Only RGBA32 data reaches pixels. Other formats pass the size check and leave pixels
			// as they were, while Unity loads them.
			if (format == TextureFormat.RGBA32)
				for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
		}
		/// <summary>
		/// This does nothing in the stub; Unity uploads the changed pixels to the GPU here.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
	}

	public class RenderTexture : Texture
	{
		public int depth;
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public bool Create() { return true; }
		public void Release() { }
	}

	public static class ImageConversion
	{
		// A valid PNG or JPEG sets the texture to the image's size (its pixels stay blank).
		public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
		{
			int w, h;
			if (PngSize(data, out w, out h)) return tex.Resize(w, h, TextureFormat.RGBA32, tex.mipmapCount > 1);
			if (JpegSize(data, out w, out h)) return tex.Resize(w, h, TextureFormat.RGB24, tex.mipmapCount > 1);
			return false;
		}

		static int BE(byte[] d, int i, int n) { int v = 0; for (int k = 0; k < n; k++) v = v << 8 | d[i + k]; return v; }

		static bool PngSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			if (d == null || d.Length < 24) return false;
			for (int i = 0; i < 8; i++) if (d[i] != sig[i]) return false;
			if (d[12] != 'I' || d[13] != 'H' || d[14] != 'D' || d[15] != 'R') return false;
			w = BE(d, 16, 4); h = BE(d, 20, 4);
			return w > 0 && h > 0;
		}

		// Walks the segments to the first start-of-frame marker.
		static bool JpegSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
			int i = 2;
			while (i + 9 < d.Length)
			{
				if (d[i] != 0xFF) return false;
				byte m = d[i + 1];
				if (m == 0xFF) { i++; continue; }
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					h = BE(d, i + 5, 2); w = BE(d, i + 7, 2);
					return w > 0 && h > 0;
				}
				i += 2 + BE(d, i + 2, 2);
			}
			return false;
		}

		// A real PNG (8-bit RGBA, no filtering) of the texture's pixels.
		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			var raw = new MemoryStream();
			Color32[] px = tex.GetPixels32();
			for (int y = tex.height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < tex.width; x++) { Color32 c = px[y * tex.width + x]; raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4); }
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			var ihdr = new byte[13];
			Put(ihdr, 0, tex.width); Put(ihdr, 4, tex.height);
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Put(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			Put(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			var c = new byte[4];
			Put(c, 0, (int)~crc);
			s.Write(c, 0, 4);
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public Vector4 border { get; private set; }
		// A blank placeholder: a small blank texture, pivot at its centre.
		public Sprite() : this(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(1, 1), 100f, default(Vector4)) { }
		Sprite(Texture2D t, Rect r, Vector2 p, float ppu, Vector4 b) { texture = t; rect = r; pivot = p; pixelsPerUnit = ppu; border = b; }

		public Bounds bounds
		{
			get
			{
				Vector2 size = rect.size / pixelsPerUnit;
				Vector2 c = (rect.size * 0.5f - pivot) / pixelsPerUnit;
				return new Bounds(new Vector3(c.x, c.y, 0), new Vector3(size.x, size.y, 0.2f));
			}
		}

		// pivot is relative (0..1); the sprite keeps it in pixels, as the engine does.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
		{
			return new Sprite(texture, rect, Vector2.Scale(pivot, rect.size), pixelsPerUnit, border);
		}
	}
}
