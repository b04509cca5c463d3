using UnityEngine;
using UnityEngine.UI;

public class GameLogo_AutoSetNativeSize : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Sizes the Image to its sprite's pixel size while keeping the aspect ratio. Does nothing
        // without an Image.
        Image thisImage = this.GetComponent<Image>();
        if(thisImage != null) {
            thisImage.preserveAspect = true;
            thisImage.SetNativeSize();
        }
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
