using UnityEngine;

namespace MyClasses
{
	/// <summary>
	/// A screen part driven by MyUGUIManager: OnUGUIInit once (finds or builds Root), then for each
	/// showing OnUGUIEnter, OnUGUIVisible until it answers true, OnUGUIUpdate every frame, and
	/// OnUGUIExit, OnUGUIInvisible until it answers true. OnDestroy drops Root.
	/// </summary>
	public abstract class MyUGUIBase
	{
		private string mPrefabName;
		private GameObject mRoot;
		private bool mIsLoaded;

		protected MyUGUIBase(string prefabName)
		{
			mPrefabName = prefabName;
		}

		public string PrefabName { get { return mPrefabName; } }
		public GameObject Root { get { return mRoot; } set { mRoot = value; } }
		public bool IsLoaded { get { return mIsLoaded; } protected set { mIsLoaded = value; } }

		public virtual void OnUGUIInit()
		{
			mIsLoaded = true;
		}

		public virtual void OnUGUIEnter()
		{
		}

		/// <summary>
		/// Shows Root. An override that animates answers false until it has finished.
		/// </summary>
		public virtual bool OnUGUIVisible()
		{
			if (mRoot != null && !mRoot.activeSelf)
			{
				mRoot.SetActive(true);
			}
			return true;
		}

		public virtual void OnUGUIUpdate(float deltaTime)
		{
		}

		public virtual void OnUGUIExit()
		{
		}

		/// <summary>
		/// Hides Root. An override that animates answers false until it has finished.
		/// </summary>
		public virtual bool OnUGUIInvisible()
		{
			if (mRoot != null && mRoot.activeSelf)
			{
				mRoot.SetActive(false);
			}
			return true;
		}

		public virtual void OnDestroy()
		{
			if (mRoot != null)
			{
				Object.Destroy(mRoot);
			}
			mRoot = null;
		}
	}
}
