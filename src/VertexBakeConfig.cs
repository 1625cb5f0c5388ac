using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Which materials a section's meshes are baked into (one bake group per target material, taking the
/// meshes drawn with its source materials), and the baked meshes of each theme, kept by section and
/// target material name, saved under Application.persistentDataPath so a later run need not bake again.
/// </summary>
public class VertexBakeConfig : ScriptableObject
{
	[Serializable]
	public class Target
	{
		public Material material;
		/// <summary>Channels the target material's shader reads besides position and baked colour.</summary>
		public VertexFilter.Channels channels;
	}

	[Serializable]
	public class Source
	{
		public Material material;
		/// <summary>The sub-mesh drawn with this material.</summary>
		public int subMesh;
	}

	[Serializable]
	public class BakeGroup
	{
		public Target target;
		public Source[] sources;

		public VertexFilter.Channels GetOutputChannels()
		{
			return VertexFilter.Channels.Position | VertexFilter.Channels.Color | target.channels;
		}
	}

	private class Bake
	{
		public VertexFilteredMeshInfo[] infos;
		public Mesh[] meshes;
	}

	public BakeGroup[] bakeGroups;

	// theme name -> mesh name -> bake
	private static Dictionary<string, Dictionary<string, Bake>> themes = new Dictionary<string, Dictionary<string, Bake>>();
	private static HashSet<string> unsaved = new HashSet<string>();

	private static string GetPath(string theme)
	{
		return Path.Combine(Application.persistentDataPath, "Bakes", theme + ".bin");
	}

	/// <summary>Reads the theme's saved bakes, unless they are loaded already.</summary>
	public void Load(string theme)
	{
		if (themes.ContainsKey(theme))
			return;

		Dictionary<string, Bake> bakes = new Dictionary<string, Bake>();
		themes[theme] = bakes;
		if (!File.Exists(GetPath(theme)))
			return;

		using (BinaryReader bin = new BinaryReader(File.OpenRead(GetPath(theme))))
		{
			for (int count = bin.ReadInt32(); count > 0; --count)
			{
				string name = bin.ReadString();
				Bake bake = new Bake();
				int length = bin.ReadInt32();
				if (length >= 0)
				{
					bake.infos = new VertexFilteredMeshInfo[length];
					bake.meshes = new Mesh[length];
					for (int i = 0; i < length; ++i)
					{
						if (!bin.ReadBoolean())
							continue;
						bake.infos[i] = VertexFilteredMeshInfo.Read(bin);
						bake.meshes[i] = bake.infos[i].ToMesh(true);
					}
				}
				bakes[name] = bake;
			}
		}
	}

	/// <summary>True when the theme has a bake of that name; its meshes are null for an empty group.</summary>
	public bool TryGetMeshes(string theme, string meshName, out Mesh[] meshes)
	{
		Dictionary<string, Bake> bakes;
		Bake bake;
		meshes = null;
		if (!themes.TryGetValue(theme, out bakes) || !bakes.TryGetValue(meshName, out bake))
			return false;
		meshes = bake.meshes;
		return true;
	}

	public void AddMeshes(string theme, string meshName, VertexFilteredMeshInfo[] infos, Mesh[] meshes)
	{
		Dictionary<string, Bake> bakes;
		if (!themes.TryGetValue(theme, out bakes))
			themes[theme] = bakes = new Dictionary<string, Bake>();
		bakes[meshName] = new Bake { infos = infos, meshes = meshes };
		unsaved.Add(theme);
	}

	/// <summary>The bake group (pass) and sub-mesh for meshes drawn with this material; pass -1 for none.</summary>
	public void GetBakeSource(Material material, out int pass, out int subMeshIndex)
	{
		pass = -1;
		subMeshIndex = 0;

		for (int i = 0; i < bakeGroups.Length; ++i)
		{
			foreach (Source source in bakeGroups[i].sources)
			{
				if (source.material == material)
				{
					pass = i;
					subMeshIndex = source.subMesh;
					return;
				}
			}
		}
	}

	/// <summary>Writes the bakes of every theme that gained some since it was last saved.</summary>
	public static void SaveAllBakes()
	{
		foreach (string theme in unsaved)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(GetPath(theme)));
			using (BinaryWriter bin = new BinaryWriter(File.Create(GetPath(theme))))
			{
				bin.Write(themes[theme].Count);
				foreach (KeyValuePair<string, Bake> bake in themes[theme])
				{
					bin.Write(bake.Key);
					VertexFilteredMeshInfo[] infos = bake.Value.infos;
					bin.Write(infos == null ? -1 : infos.Length);
					if (infos == null)
						continue;
					foreach (VertexFilteredMeshInfo info in infos)
					{
						bin.Write(info != null);
						if (info != null)
							info.Write(bin);
					}
				}
			}
		}
		unsaved.Clear();
	}

	/// <summary>Saves, then lets go of the bakes of every theme but the one named (all when null).</summary>
	public static void UnloadAllBakes(string exceptTheme)
	{
		SaveAllBakes();
		foreach (string theme in new List<string>(themes.Keys))
		{
			if (theme != exceptTheme)
				themes.Remove(theme);
		}
	}
}
