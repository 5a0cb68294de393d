using System.IO;
using System.IO.Compression;

/// <summary>
/// Deflate packing of saved maps, game states and channel map data (stored as Base64 text).
/// </summary>
public static class Compression
{
	public static byte[] Compress(byte[] data)
	{
		MemoryStream ms = new MemoryStream();
		using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress))
		{
			ds.Write(data, 0, data.Length);
		}
		return ms.ToArray();
	}

	// Throws on data that is not deflate; MapControl.Validate catches it.
	public static byte[] Decompress(byte[] data)
	{
		MemoryStream ms = new MemoryStream();
		using (DeflateStream ds = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
		{
			ds.CopyTo(ms);
		}
		return ms.ToArray();
	}
}
