using UnityEngine;

/// <summary>
/// Keeps this object alive across scene loads from its first Start.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour {

    public DontDestroyOnLoad()
    {

    }
	// Use this for initialization
	void Start () {
	    DontDestroyOnLoad(gameObject);
	}
}
