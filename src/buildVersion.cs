/*
 * On Start, centres the Text component on the same GameObject and clears its text.
 */
using UnityEngine;
using UnityEngine.UI;


public class buildVersion : MonoBehaviour {
    Text versionLabel;
    void Start () {		
        string version = Application.version;
        versionLabel = GetComponent<Text>();
        versionLabel.alignment = TextAnchor.MiddleCenter;

        versionLabel.text = string.Empty;
	}
	
	void Update () {
	
	}
}
