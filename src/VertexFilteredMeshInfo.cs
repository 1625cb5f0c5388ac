using System.IO;
using UnityEngine;

/// <summary>
/// A baked mesh's vertex data, kept so it can be saved with the bakes and made into meshes again.
/// Part of the vertex light baker's renderer stand-in (see VertexFilter). A channel not baked is null.
/// </summary>
public class VertexFilteredMeshInfo
{
	public string name;
	public Vector3[] vertices;
	public Vector3[] normals;
	public Color[] colors;
	public Vector2[] uv;
	public int[] triangles;

	/// <summary>Fills the mesh with this data.</summary>
	public void Apply(Mesh mesh, bool recalculateBounds)
	{
		mesh.name = name;
		mesh.vertices = vertices;
		if (normals != null)
			mesh.normals = normals;
		if (colors != null)
			mesh.colors = colors;
		if (uv != null)
			mesh.uv = uv;
		mesh.triangles = triangles;
		if (recalculateBounds)
			mesh.RecalculateBounds();
	}

	public Mesh ToMesh(bool recalculateBounds)
	{
		Mesh mesh = new Mesh();
		Apply(mesh, recalculateBounds);
		return mesh;
	}

	public void Write(BinaryWriter bin)
	{
		bin.Write(name);
		WriteFloats(bin, vertices, v => new float[] {v.x, v.y, v.z});
		WriteFloats(bin, normals, v => new float[] {v.x, v.y, v.z});
		WriteFloats(bin, colors, c => new float[] {c.r, c.g, c.b, c.a});
		WriteFloats(bin, uv, v => new float[] {v.x, v.y});
		bin.Write(triangles.Length);
		foreach (int index in triangles)
			bin.Write(index);
	}

	public static VertexFilteredMeshInfo Read(BinaryReader bin)
	{
		VertexFilteredMeshInfo info = new VertexFilteredMeshInfo();
		info.name = bin.ReadString();
		info.vertices = ReadFloats(bin, 3, f => new Vector3(f[0], f[1], f[2]));
		info.normals = ReadFloats(bin, 3, f => new Vector3(f[0], f[1], f[2]));
		info.colors = ReadFloats(bin, 4, f => new Color(f[0], f[1], f[2], f[3]));
		info.uv = ReadFloats(bin, 2, f => new Vector2(f[0], f[1]));
		info.triangles = new int[bin.ReadInt32()];
		for (int i = 0; i < info.triangles.Length; ++i)
			info.triangles[i] = bin.ReadInt32();
		return info;
	}

	// An array of null is written as length -1.
	private static void WriteFloats<T>(BinaryWriter bin, T[] values, System.Func<T, float[]> get)
	{
		bin.Write(values == null ? -1 : values.Length);
		if (values == null)
			return;
		foreach (T value in values)
			foreach (float f in get(value))
				bin.Write(f);
	}

	private static T[] ReadFloats<T>(BinaryReader bin, int size, System.Func<float[], T> make)
	{
		int length = bin.ReadInt32();
		if (length < 0)
			return null;
		T[] values = new T[length];
		float[] f = new float[size];
		for (int n = 0; n < length; ++n)
		{
			for (int i = 0; i < size; ++i)
				f[i] = bin.ReadSingle();
			values[n] = make(f);
		}
		return values;
	}
}
