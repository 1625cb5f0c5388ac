using System;
using UnityEngine;

/// <summary>
/// The vertex light baker. Renderer stand-in: baking combines the meshes given and keeps the
/// channels asked for, without computing any lighting; rebaking in place leaves a mesh as it is.
/// </summary>
public static class VertexFilter
{
	[Flags]
	public enum Channels { Position = 1, Normal = 2, Color = 4, UV = 8 }

	/// <summary>The theme states that change how the baker colours vertices.</summary>
	[Flags]
	public enum Site { Snow = 1, Desert = 2, Halloween = 4 }

	public static int GetFlags(string[] stateFlags)
	{
		int flags = 0;
		Site site;
		if (stateFlags != null)
		{
			foreach (string flag in stateFlags)
			{
				if (Enum.TryParse(flag, true, out site))
					flags |= (int)site;
			}
		}
		return flags;
	}

	public static VertexFilteredMeshInfo BakeMesh(CombineInstance[] combines, VertexBakeConfig.Source[] sources,
		Channels outFormat, int siteFlags, LightBakeParams lightParams)
	{
		Mesh combined = new Mesh();
		combined.CombineMeshes(combines, true, true);

		VertexFilteredMeshInfo info = new VertexFilteredMeshInfo();
		info.vertices = combined.vertices;
		info.triangles = combined.triangles;
		if ((outFormat & Channels.Normal) != 0)
			info.normals = combined.normals;
		if ((outFormat & Channels.Color) != 0)
			info.colors = combined.colors;
		if ((outFormat & Channels.UV) != 0)
			info.uv = combined.uv;
		return info;
	}

	public static void RebakeMesh(MeshFilter meshFilter, int siteFlags)
	{
	}
}
