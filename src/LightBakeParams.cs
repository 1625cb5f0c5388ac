using UnityEngine;

/// <summary>
/// The light a section's meshes are baked with. Part of the vertex light baker's renderer stand-in
/// (see VertexFilter): the values are kept, no lighting is computed from them.
/// </summary>
public class LightBakeParams
{
	public Vector3 lightDir;
	public Color lightColor;
	public Color ambientColor;

	public void UseCurrentAmbient()
	{
		ambientColor = RenderSettings.ambientLight;
	}
}
