/*
 * Holds one scene's ID, name and state, which starts at Idle. AddPanel sorts panels into a single
 * HUD slot or an ordered list of the other panels.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MyClasses
{
	public class MyUGUIScene
	{
		public MyUGUIScene (MyUGUIManager.ESceneID sceneID, string sceneName)
		{
			mID = sceneID;
			mState = MyUGUIManager.ESceneState.Idle;
			mSceneName = sceneName;
			mHUDPanel = null;
			mListPanel = new List <MyUGUIPanel> ();
		}
		
		public void AddPanel (MyUGUIPanel panel)
		{
			// A null panel is ignored without any log.
			if (panel != null)
			{
				if (panel.IsHUD)
				{
					// A second HUD panel is refused with an error log, and the first one stays in
					// place.
					if (mHUDPanel != null)
					{
						Debug.LogError ("[" + GetType ().Name + "] " + MethodBase.GetCurrentMethod ().Name + 
							"() - failed to add " + panel.ID + " because each scene can only have 1 HUD panel");
					}
					else
					{
						mHUDPanel = panel;
					}
				}
				else
				{
					mListPanel.Add (panel);
				}
			}
		}

		#region GET PROPERTIES
		public MyUGUIManager.ESceneID ID { get { return mID; } }
		/// <summary>
		/// State is the only property with a setter.
		/// </summary>
		public MyUGUIManager.ESceneState State { get { return mState; } set { mState = value; } }
		public MyUGUIPanel HUDPanel { get { return mHUDPanel; } }
		/// <summary>
		/// Returns the stored list itself, so changes callers make to it change the scene's panels.
		/// </summary>
		public List <MyUGUIPanel> ListPanel { get { return mListPanel; } }
		public string SceneName { get { return mSceneName; } }
		#endregion

		private MyUGUIManager.ESceneID mID;
		private MyUGUIManager.ESceneState mState;
		private MyUGUIPanel mHUDPanel;
		private List <MyUGUIPanel> mListPanel;
		private string mSceneName;
	}
}
