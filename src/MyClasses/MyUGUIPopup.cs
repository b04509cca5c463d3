using UnityEngine;

namespace MyClasses
{
	/// <summary>
	/// A popup shown over the panels by MyUGUIManager.ShowPopup. Its Root is the child named
	/// PrefabName of the "Popups" group on the manager's canvas, made from the prefab
	/// Resources/Prefabs/UGUI/Popups/&lt;PrefabName&gt; the first time.
	/// </summary>
	public abstract class MyUGUIPopup : MyUGUIBase
	{
		private const string PREFAB_FOLDER = "Prefabs/UGUI/Popups/";

		private MyUGUIManager.EPopupID mID;

		protected MyUGUIPopup(MyUGUIManager.EPopupID id, string prefabName) : base(prefabName)
		{
			mID = id;
		}

		public MyUGUIManager.EPopupID ID { get { return mID; } }

		public override void OnUGUIInit()
		{
			base.OnUGUIInit();

			GameObject canvas = MyUGUIManager.Instance.Canvas;
			GameObject groupPopups = MyUtilities.FindChildObject(canvas, "Popups");
			// Created after the Panels group, so popups draw over every panel.
			if (groupPopups == null)
			{
				groupPopups = new GameObject("Popups");
				RectTransform groupRectTransform = groupPopups.AddComponent<RectTransform>();
				groupRectTransform.offsetMin = Vector2.zero;
				groupRectTransform.offsetMax = Vector2.zero;
				groupRectTransform.anchorMin = Vector2.zero;
				groupRectTransform.anchorMax = Vector2.one;
				groupRectTransform.pivot = Vector2.one * 0.5f;
				groupPopups.transform.SetParent(canvas.transform, false);
				groupPopups.transform.SetAsLastSibling();
			}

			Root = MyUtilities.FindChildObject(groupPopups, PrefabName);
			if (Root == null)
			{
				Object prefab = Resources.Load(PREFAB_FOLDER + PrefabName);
				if (prefab == null)
				{
					Debug.LogError("[" + GetType().Name + "] OnUGUIInit() - no prefab at Resources/" + PREFAB_FOLDER + PrefabName);
					return;
				}
				GameObject popup = Object.Instantiate(prefab) as GameObject;
				popup.name = PrefabName;
				popup.transform.SetParent(groupPopups.transform, false);
				Root = popup;
			}
			Root.SetActive(false);
		}

		/// <summary>
		/// Closes this popup; a popup that is not shown stays as it is.
		/// </summary>
		public void Hide()
		{
			MyUGUIManager.Instance.HidePopup(this);
		}
	}
}
