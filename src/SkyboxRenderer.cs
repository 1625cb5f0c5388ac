using System;
using UnityEngine;

/// <summary>
/// The sky drawn behind a theme. Renderer stand-in: loading takes the theme's sky texture from
/// Resources and keeps it; nothing is drawn.
/// </summary>
public class SkyboxRenderer : MonoBehaviour
{
	public static Texture2D texture;
	private static int loadedTheme = -1;

	/// <summary>Loads the sky of the theme at index (below zero: the current theme) and then calls back.</summary>
	public static void LoadFromResources(int themeIndex, bool reload, Action onLoaded)
	{
		if (themeIndex < 0)
			themeIndex = ThemeInfo.currentIndex;
		if (reload || texture == null || loadedTheme != themeIndex)
		{
			texture = Resources.Load<Texture2D>(Global.ResourceRoot + "/Skybox/" + ThemeInfoSet.instance.data[themeIndex].name);
			loadedTheme = themeIndex;
		}
		if (onLoaded != null)
			onLoaded();
	}
}
