/*
 * Sets a UI Text to the localized string for keyValue when the object wakes. LocalizeText can be
 * called again later with another key.
 */
using UnityEngine;
using UnityEngine.UI;

using MyClasses;

public class LocalizedText : MonoBehaviour 
{
	public string keyValue;

	private Text text;

	public void Awake()
	{
		LocalizeText(keyValue);
	}

	public void LocalizeText(string keyValue)
	{
		if (string.IsNullOrEmpty(keyValue))
		{
			PhoenixDebug.LogError("Please set the KeyValue that should be used for this Text (" + name + ")");
			return;
		}

		// The Text component is looked up once and cached. A missing key or a missing component
		// only logs an error.
		if (text == null)
		{
			text = gameObject.GetComponent<Text>();
			if (text == null)
			{
				PhoenixDebug.LogError("Couldn't find Text component on GameObject named '" + name + "'");
				return;
			}
		}

		text.text = MyLocalizationManager.LoadKey(keyValue);
	}
}
