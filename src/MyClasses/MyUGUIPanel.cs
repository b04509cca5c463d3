/*
 * Base for UI panels: the constructor records the panel ID and its flags, and OnUGUIInit builds
 * the panel's object tree. OnUGUIInit picks the top canvas for HUD panels or the normal canvas
 * otherwise. It finds or creates a full-stretch "Panels" container there, then finds or
 * instantiates the prefab under it and leaves it inactive. OnUGUIEnter registers only non-HUD
 * panels with the manager, and OnDestroy clears IsLoaded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MyClasses
{
	public abstract class MyUGUIPanel: MyUGUIBase
	{
		public MyUGUIPanel (MyUGUIManager.EPanelID id, string prefabName, bool isInitWhenLoadScene, bool isEnableTouchFX, bool isHUD = false): base(prefabName)
		{
			mID = id;
			mIsInitWhenLoadScene = isInitWhenLoadScene;
			mIsEnableTouchFX = isEnableTouchFX;
			mIsHUD = isHUD;
		}
		public MyUGUIManager.EPanelID ID { get { return mID; } }
		public bool IsInitWhenLoadScene { get { return mIsInitWhenLoadScene; } }
		public bool IsEnableTouchFX { get { return mIsEnableTouchFX; } }
		public bool IsHUD { get { return mIsHUD; } }
		
		public override void OnUGUIInit ()
		{
			base.OnUGUIInit ();

			GameObject canvas = mIsHUD? MyUGUIManager.Instance.CanvasOnTop: MyUGUIManager.Instance.Canvas;
			GameObject groupPanels = MyUtilities.FindChildObject (canvas, "Panels");
			if (groupPanels == null)
			{
				groupPanels = new GameObject ("Panels");
				// Zero offsets with anchors from (0,0) to (1,1) make the container fill its canvas
				// exactly.
				RectTransform groupPanelsRectTransform = groupPanels.AddComponent <RectTransform> ();
				groupPanelsRectTransform.offsetMin = Vector2.zero;
				groupPanelsRectTransform.offsetMax = Vector2.zero;
				groupPanelsRectTransform.anchorMin = Vector2.zero;
				groupPanelsRectTransform.anchorMax = Vector2.one;
				groupPanelsRectTransform.pivot = Vector2.one * 0.5f;
				groupPanels.AddComponent <CanvasRenderer> ();
				groupPanels.transform.SetParent (canvas.transform, false);
				// Moving the container to first sibling puts it before any other canvas children,
				// which UGUI draws on top of it.
				groupPanels.transform.SetAsFirstSibling ();
			}
			// A child already named after the prefab is reused, so calling init again does not
			// make a second copy.
			Root = MyUtilities.FindChildObject (groupPanels, PrefabName);
			if (Root == null)
			{
				// The prefab is loaded from "Prefabs/UGUI/Panels/" plus PrefabName, and the
				// instance is renamed to PrefabName so later lookups by name find it.
				GameObject panel = UnityEngine.Object.Instantiate (Resources.Load ("Prefabs/UGUI/Panels/" + PrefabName), Vector3.zero, Quaternion.identity) as GameObject;
				panel.name = PrefabName;
				panel.transform.SetParent (groupPanels.transform, false);
				Root = MyUtilities.FindChildObject (groupPanels, PrefabName);
			}
			// The root is left inactive whether it was found or just created.
			Root.SetActive (false);
		}
		public override void OnUGUIEnter ()
		{
			base.OnUGUIEnter ();

			// HUD panels are never registered with the manager here.
			if (!mIsHUD)
			{
				MyUGUIManager.Instance.RegisterPanel (this);
			}
		}
		public override bool OnUGUIVisible ()
		{
			return base.OnUGUIVisible ();
		}
		public override void OnUGUIUpdate (float deltaTime)
		{

		}
		public override void OnUGUIExit ()
		{
			base.OnUGUIExit ();
		}
		public override bool OnUGUIInvisible ()
		{
			return base.OnUGUIInvisible ();
		}
		public override void OnDestroy ()
		{
			base.OnDestroy ();

			IsLoaded = false;
		}
		
		private MyUGUIManager.EPanelID mID;
		private bool mIsInitWhenLoadScene;
		private bool mIsEnableTouchFX;
		private bool mIsHUD;
	}
}
