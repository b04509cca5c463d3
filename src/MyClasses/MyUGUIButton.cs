using UnityEngine;
using UnityEngine.UI;

namespace MyClasses
{
	/// <summary>
	/// A button with a text label: the label, visibility, grey look and clickability are set
	/// through it.
	/// </summary>
	public class MyUGUIButton : MonoBehaviour
	{
		/// <summary>
		/// Writes the first Text found on the button or below it.
		/// </summary>
		public void SetText(string text)
		{
			Text label = GetComponentInChildren<Text>(true);
			if (label != null)
			{
				label.text = text;
			}
		}

		public void SetActive(bool isActive)
		{
			gameObject.SetActive(isActive);
		}

		/// <summary>
		/// Grey puts the shared grayscale material on every Image of the button; not grey puts
		/// back the default material.
		/// </summary>
		public void SetGray(bool isGray)
		{
			Material material = isGray ? MyAssetManager.Get2DGrayScale() : null;
			Image[] images = GetComponentsInChildren<Image>(true);
			for (int i = 0; i < images.Length; i++)
			{
				images[i].material = material;
			}
		}

		/// <summary>
		/// Whether the Button on this object reacts to clicks.
		/// </summary>
		public void SetEnable(bool isEnable)
		{
			Button button = GetComponent<Button>();
			if (button != null)
			{
				button.interactable = isEnable;
			}
		}
	}
}
