using UnityEngine;

/// <summary>
/// Requires an Animator on the same object; the toggle handler has no body yet.
/// </summary>
[RequireComponent (typeof (Animator))]
public class SoundButton : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{	
	}
	
	void ToggleSoundButton()
	{
	}
}
