using System.IO;
using System.IO.Compression;

/// <summary>
/// Decompresses the data the game ships compressed (GZip).
/// </summary>
public static class DraranorCompression
{
	public static byte[] DecompressBytes(byte[] compressed)
	{
		using (var input = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
		using (var output = new MemoryStream())
		{
			input.CopyTo(output);
			return output.ToArray();
		}
	}
}
