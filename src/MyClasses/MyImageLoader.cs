using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts the picture at the Resources path m_Path into the Image (as a Sprite) or RawImage (as a
/// texture) on the same GameObject. Callers set m_Path, then call Refresh. Global namespace: its
/// users (ConsoleLogoLocalizer, MainMenuLogoLocalizer, ProductItem) have no "using MyClasses".
/// </summary>
public class MyImageLoader : MonoBehaviour
{
	public string m_Path;

	/// <summary>
	/// A path that finds nothing is reported and leaves the current picture in place.
	/// </summary>
	public void Refresh()
	{
		if (string.IsNullOrEmpty(m_Path))
		{
			return;
		}

		Image image = GetComponent<Image>();
		if (image != null)
		{
			Sprite sprite = Resources.Load<Sprite>(m_Path);
			if (sprite == null)
			{
				Debug.LogWarning("[MyImageLoader] no sprite at Resources/" + m_Path + " for " + name);
				return;
			}
			image.sprite = sprite;
			return;
		}

		RawImage rawImage = GetComponent<RawImage>();
		if (rawImage != null)
		{
			Texture2D texture = Resources.Load<Texture2D>(m_Path);
			if (texture == null)
			{
				Debug.LogWarning("[MyImageLoader] no texture at Resources/" + m_Path + " for " + name);
				return;
			}
			rawImage.texture = texture;
			return;
		}

		Debug.LogWarning("[MyImageLoader] " + name + " has no Image or RawImage to show " + m_Path);
	}
}
