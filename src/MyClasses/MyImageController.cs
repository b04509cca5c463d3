using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sprite library of the on-screen controller skins, filled in the inspector. Each style list
/// holds 29 sprites in the order ControlLayoutManager.ControllerStyle reads them: [0] D-pad,
/// [1..8] D-pad up, down, left, right, up-left, up-right, down-left, down-right, then a normal and
/// a pressed sprite for A, B, C, X, Y, Z, Start, C1, C2 and C3. m_ListSpriteJoy holds [0] the
/// stick ring and [1] the knob. Global namespace: ControlLayoutManager has no "using MyClasses".
/// </summary>
public class MyImageController : MonoBehaviour
{
	private static MyImageController mInstance;

	public List<Sprite> m_ListSpriteModern = new List<Sprite>();
	public List<Sprite> m_ListSpriteArcade = new List<Sprite>();
	public List<Sprite> m_ListSpriteJoy = new List<Sprite>();

	/// <summary>
	/// The one in the scene; it must be there before ControlLayoutManager loads its textures.
	/// </summary>
	public static MyImageController Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = FindObjectOfType<MyImageController>();
			}
			return mInstance;
		}
	}

	private void Awake()
	{
		mInstance = this;
	}

	private void OnDestroy()
	{
		if (mInstance == this)
		{
			mInstance = null;
		}
	}
}
