/*
 * Points the logo loader at the image for the current game, then reloads it. For example,
 * indexGame 0 gives "Logo/logo1".
 */
using UnityEngine;

public class MainMenuLogoLocalizer : MonoBehaviour {

	public MyImageLoader mainMenuLogo;

	void Start () {
		string path = "Logo/logo{0}";
		path = string.Format(path, (GameConfigs.indexGame + 1));
		mainMenuLogo.m_Path = path;
		mainMenuLogo.Refresh();
	}
}
