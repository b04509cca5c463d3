using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MyClasses
{
	/// <summary>
	/// Runs the UGUI screens: scenes (each a set of panels, at most one of them HUD), the cover
	/// panels shown while a scene changes, and a stack of popups. It calls the lifecycle of every
	/// MyUGUIBase from its own Update. Panels live on Canvas (group "Panels"), popups on Canvas over
	/// them (group "Popups"), HUD and cover panels on CanvasOnTop; both canvases are children of
	/// the manager, which survives scene loads.
	/// </summary>
	public class MyUGUIManager : MonoBehaviour
	{
		public enum ESceneID
		{
			MainMenu,
			Gameplay,
		}

		public enum ESceneState
		{
			Idle,
			Loading,
			Visible,
		}

		public enum EPanelID
		{
			Empty,
			SplashPanel,
			MainMenuPanel,
			GameplayPanel,
		}

		public enum EPopupID
		{
			DialogWithoutButtons,
			DialogWith1Button,
			DialogWith2Buttons,
			TestCustomPopup,
		}

		public enum EWaitingPopupID
		{
			Loading,
			Connecting,
		}

		/// <summary>
		/// A panel with nothing of its own, e.g. the splash cover.
		/// </summary>
		private sealed class MyUGUIPlainPanel : MyUGUIPanel
		{
			public MyUGUIPlainPanel(EPanelID id, string prefabName, bool isHUD) : base(id, prefabName, false, false, isHUD)
			{
			}
		}

		private static MyUGUIManager mInstance;

		private GameObject mCanvas;
		private GameObject mCanvasOnTop;

		private List<MyUGUIScene> mListScene;
		private List<MyUGUIPanel> mListCoverPanel;
		private Dictionary<EPopupID, MyUGUIPopup> mDicPopup = new Dictionary<EPopupID, MyUGUIPopup>();

		private MyUGUIScene mCurrentScene;
		private MyUGUIPanel mCurrentPanel;
		private List<MyUGUIPopup> mListPopup = new List<MyUGUIPopup>();

		// A scene change asked for, done by the next Update; the cover goes the Update after.
		private MyUGUIScene mNextScene;
		private MyUGUIPanel mNextPanel;
		private MyUGUIPanel mCoverPanel;
		private bool mIsCoverToHide;

		// Lifecycle phases: showing (OnUGUIVisible polled), shown (OnUGUIUpdate), hiding (OnUGUIInvisible polled).
		private List<MyUGUIBase> mListShowing = new List<MyUGUIBase>();
		private List<MyUGUIBase> mListShown = new List<MyUGUIBase>();
		private List<MyUGUIBase> mListHiding = new List<MyUGUIBase>();

		public static MyUGUIManager Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = FindObjectOfType<MyUGUIManager>();
					if (mInstance == null)
					{
						GameObject obj = new GameObject("MyUGUIManager");
						mInstance = obj.AddComponent<MyUGUIManager>();
					}
				}
				return mInstance;
			}
		}

		public GameObject Canvas
		{
			get
			{
				if (mCanvas == null)
				{
					mCanvas = _GetCanvas("Canvas", 0);
				}
				return mCanvas;
			}
		}

		public GameObject CanvasOnTop
		{
			get
			{
				if (mCanvasOnTop == null)
				{
					mCanvasOnTop = _GetCanvas("CanvasOnTop", 100);
				}
				return mCanvasOnTop;
			}
		}

		#region Unity
		private void Awake()
		{
			if (mInstance == null)
			{
				mInstance = this;
			}
			if (mInstance == this)
			{
				DontDestroyOnLoad(gameObject);
			}
		}

		private void Update()
		{
			float deltaTime = Time.deltaTime;

			if (mIsCoverToHide)
			{
				mIsCoverToHide = false;
				_Exit(mCoverPanel, false);
				mCoverPanel = null;
			}
			if (mNextScene != null)
			{
				_ChangeScene();
			}

			foreach (MyUGUIBase ui in mListShowing.ToArray())
			{
				if (mListShowing.Contains(ui) && ui.OnUGUIVisible())
				{
					mListShowing.Remove(ui);
					mListShown.Add(ui);
				}
			}
			foreach (MyUGUIBase ui in mListShown.ToArray())
			{
				if (mListShown.Contains(ui))
				{
					ui.OnUGUIUpdate(deltaTime);
				}
			}
			foreach (MyUGUIBase ui in mListHiding.ToArray())
			{
				if (mListHiding.Contains(ui) && ui.OnUGUIInvisible())
				{
					mListHiding.Remove(ui);
				}
			}
		}

		private void OnDestroy()
		{
			if (mInstance == this)
			{
				mInstance = null;
			}
		}
		#endregion

		#region Public
		/// <summary>
		/// Changes to a scene on the next frame. panelID names the panel of that scene to show
		/// (Empty: its first panel), or a cover panel (the splash) that stays over the change
		/// until the new scene is up.
		/// </summary>
		public void ShowScene(ESceneID sceneID, EPanelID panelID)
		{
			_InitIfNeeded();

			MyUGUIScene scene = mListScene.Find(s => s.ID == sceneID);
			if (scene == null)
			{
				Debug.LogError("[" + GetType().Name + "] " + MethodBase.GetCurrentMethod().Name + "() - no scene " + sceneID);
				return;
			}

			MyUGUIPanel cover = mListCoverPanel.Find(p => p.ID == panelID);
			mNextScene = scene;
			mNextPanel = cover == null ? _FindPanel(scene, panelID) : null;
			if (mNextPanel == null && scene.ListPanel.Count > 0)
			{
				mNextPanel = scene.ListPanel[0];
			}
			if (cover != null && cover != mCoverPanel)
			{
				if (mCoverPanel != null)
				{
					_Exit(mCoverPanel, true);
				}
				mCoverPanel = cover;
				_Enter(cover);
			}
			mIsCoverToHide = false;
		}

		/// <summary>
		/// Shows a panel of the current scene in place of the current one. A panel of another
		/// scene changes to that scene.
		/// </summary>
		public void ShowPanel(EPanelID panelID)
		{
			_InitIfNeeded();

			MyUGUIPanel panel = mCurrentScene == null ? null : _FindPanel(mCurrentScene, panelID);
			if (panel == null)
			{
				MyUGUIScene scene = mListScene.Find(s => _FindPanel(s, panelID) != null);
				if (scene == null)
				{
					Debug.LogError("[" + GetType().Name + "] " + MethodBase.GetCurrentMethod().Name + "() - no panel " + panelID);
					return;
				}
				ShowScene(scene.ID, panelID);
				return;
			}
			if (panel == mCurrentPanel && (mListShowing.Contains(panel) || mListShown.Contains(panel)))
			{
				return;
			}

			if (mCurrentPanel != null)
			{
				_Exit(mCurrentPanel, false);
			}
			_Enter(panel);
		}

		/// <summary>
		/// Shows a popup on top of the others and returns it, ready for its setters. A popup
		/// already shown is only brought to the top.
		/// </summary>
		public MyUGUIPopup ShowPopup(EPopupID popupID)
		{
			MyUGUIPopup popup;
			if (!mDicPopup.TryGetValue(popupID, out popup))
			{
				popup = _CreatePopup(popupID);
				mDicPopup.Add(popupID, popup);
			}

			_Enter(popup);
			mListPopup.Remove(popup);
			mListPopup.Add(popup);
			if (popup.Root != null)
			{
				popup.Root.transform.SetAsLastSibling();
			}
			return popup;
		}

		/// <summary>
		/// Closes every popup; immediately skips any closing animation.
		/// </summary>
		public void HideAllPopups(bool isImmediately)
		{
			foreach (MyUGUIPopup popup in mListPopup.ToArray())
			{
				mListPopup.Remove(popup);
				_Exit(popup, isImmediately);
			}
		}

		/// <summary>
		/// Called by a panel when it is entered: it becomes the current panel of the scene.
		/// </summary>
		public void RegisterPanel(MyUGUIPanel panel)
		{
			mCurrentPanel = panel;
			if (mCurrentScene != null && !panel.IsHUD && !mCurrentScene.ListPanel.Contains(panel))
			{
				mCurrentScene.AddPanel(panel);
			}
		}

		public void HidePopup(MyUGUIPopup popup)
		{
			if (mListPopup.Remove(popup))
			{
				_Exit(popup, false);
			}
		}
		#endregion

		#region Private
		/// <summary>
		/// The sample screens: a main menu with the language switch, a gameplay scene with the
		/// debug drawing, and the splash cover.
		/// </summary>
		private void _InitIfNeeded()
		{
			if (mListScene != null)
			{
				return;
			}

			mListScene = new List<MyUGUIScene>();
			mListCoverPanel = new List<MyUGUIPanel>();

			MyUGUIScene mainMenu = new MyUGUIScene(ESceneID.MainMenu, ESceneID.MainMenu.ToString());
			mainMenu.AddPanel(new TestLocalizationPanel(EPanelID.MainMenuPanel, "TestLocalizationPanel", true, false, false));
			mListScene.Add(mainMenu);

			MyUGUIScene gameplay = new MyUGUIScene(ESceneID.Gameplay, ESceneID.Gameplay.ToString());
			gameplay.AddPanel(new TestDrawPanel(EPanelID.GameplayPanel, "TestDrawPanel", true, false, false));
			mListScene.Add(gameplay);

			mListCoverPanel.Add(new MyUGUIPlainPanel(EPanelID.SplashPanel, "SplashPanel", true));
		}

		private MyUGUIPopup _CreatePopup(EPopupID popupID)
		{
			string prefabName = popupID.ToString();
			switch (popupID)
			{
				case EPopupID.DialogWithoutButtons:
					return new MyUGUIDialogWithoutButtons(popupID, prefabName);
				case EPopupID.DialogWith1Button:
					return new MyUGUIDialogWith1Button(popupID, prefabName);
				case EPopupID.DialogWith2Buttons:
					return new MyUGUIDialogWith2Buttons(popupID, prefabName);
				default:
					return new TestCustomPopup(popupID, prefabName);
			}
		}

		private static MyUGUIPanel _FindPanel(MyUGUIScene scene, EPanelID panelID)
		{
			if (panelID == EPanelID.Empty)
			{
				return null;
			}
			if (scene.HUDPanel != null && scene.HUDPanel.ID == panelID)
			{
				return scene.HUDPanel;
			}
			return scene.ListPanel.Find(p => p.ID == panelID);
		}

		/// <summary>
		/// Leaves the current scene (popups closed, its panels hidden and destroyed), loads the
		/// next one (panels marked init-when-load-scene first) and shows its HUD and start panel.
		/// </summary>
		private void _ChangeScene()
		{
			MyUGUIScene scene = mNextScene;
			MyUGUIPanel panel = mNextPanel;
			mNextScene = null;
			mNextPanel = null;

			HideAllPopups(true);
			if (mCurrentScene != null)
			{
				List<MyUGUIPanel> oldPanels = new List<MyUGUIPanel>(mCurrentScene.ListPanel);
				if (mCurrentScene.HUDPanel != null)
				{
					oldPanels.Add(mCurrentScene.HUDPanel);
				}
				foreach (MyUGUIPanel oldPanel in oldPanels)
				{
					_Exit(oldPanel, true);
					mListHiding.Remove(oldPanel);
					if (oldPanel.IsLoaded)
					{
						oldPanel.OnDestroy();
					}
				}
				mCurrentScene.State = ESceneState.Idle;
			}

			mCurrentScene = scene;
			mCurrentPanel = null;
			scene.State = ESceneState.Loading;
			foreach (MyUGUIPanel newPanel in scene.ListPanel)
			{
				if (newPanel.IsInitWhenLoadScene && !newPanel.IsLoaded)
				{
					newPanel.OnUGUIInit();
				}
			}
			if (scene.HUDPanel != null)
			{
				_Enter(scene.HUDPanel);
			}
			if (panel != null)
			{
				_Enter(panel);
			}
			scene.State = ESceneState.Visible;

			mIsCoverToHide = mCoverPanel != null;
		}

		private void _Enter(MyUGUIBase ui)
		{
			if (!ui.IsLoaded)
			{
				ui.OnUGUIInit();
			}
			mListHiding.Remove(ui);
			if (mListShowing.Contains(ui) || mListShown.Contains(ui))
			{
				return;
			}

			ui.OnUGUIEnter();
			if (ui.OnUGUIVisible())
			{
				mListShown.Add(ui);
			}
			else
			{
				mListShowing.Add(ui);
			}
		}

		private void _Exit(MyUGUIBase ui, bool isImmediately)
		{
			bool isShown = mListShown.Remove(ui);
			isShown = mListShowing.Remove(ui) || isShown;
			if (!isShown)
			{
				return;
			}
			if (ui == mCurrentPanel)
			{
				mCurrentPanel = null;
			}

			ui.OnUGUIExit();
			if (!ui.OnUGUIInvisible())
			{
				if (isImmediately)
				{
					if (ui.Root != null)
					{
						ui.Root.SetActive(false);
					}
				}
				else
				{
					mListHiding.Add(ui);
				}
			}
		}

		private GameObject _GetCanvas(string name, int sortingOrder)
		{
			Transform existing = transform.Find(name);
			if (existing != null)
			{
				return existing.gameObject;
			}

			GameObject canvas = new GameObject(name);
			canvas.AddComponent<RectTransform>();
			UnityEngine.Canvas canvasComponent = canvas.AddComponent<UnityEngine.Canvas>();
			canvasComponent.sortingOrder = sortingOrder;
			canvas.transform.SetParent(transform, false);
			return canvas;
		}
		#endregion
	}
}
