/*
 * Keeps the instances of one prefab in a free list and an occupied list, each parented under its
 * matching root. Use takes the first inactive free instance, and if there is none, Create loads
 * the prefab from Resources once and instantiates a copy. Both leave the object inactive under the
 * occupied root, so the caller must activate it. Return moves an instance back to the free side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyClasses
{
	public class MyPooler
	{
		private string mName;
		private MyPoolManager.EPoolType mType;

		private GameObject mTemplate;
		private GameObject mRootFree;
		private GameObject mRootOccupied;

		private List<GameObject> mListFree;
		private List<GameObject> mListOccupied;

		public MyPooler(string name, MyPoolManager.EPoolType type, GameObject rootFree, GameObject rootOccupied)
		{
			mName = name;
			mType = type;
			mRootFree = rootFree;
			mRootOccupied = rootOccupied;

			mListFree = new List<GameObject>();
			mListOccupied = new List<GameObject>();
		}

		public string Name
		{
			get { return mName; }
		}

		public GameObject Use()
		{
			if (mListFree != null)
			{
				GameObject obj;
				for (int i = 0, n = mListFree.Count; i < n; ++i)
				{
					obj = mListFree[i];
					// Free instances that are still active in the hierarchy are skipped. Removing
					// from the list here does no harm because the loop returns right after.
					if (!obj.activeInHierarchy)
					{
						obj.transform.SetParent(mRootOccupied.transform, false);
						obj.SetActive(false);

						if (!mListOccupied.Contains(obj))
						{
							mListOccupied.Add(obj);
						}

						mListFree.Remove(obj);

						return obj;
					}
				}
			}

			// can't find it in mListFree or mListFree is null
			return Create();
		}

		public void Return(GameObject obj)
		{
			if (obj != null)
			{
				obj.transform.SetParent(mRootFree.transform, false);
				obj.SetActive(false);

				if (!mListFree.Contains(obj))
				{
					mListFree.Add(obj);
				}

				mListOccupied.Remove(obj);
			}
		}

		/// <summary>
		/// This way would create an additional new one always.
		/// </summary>
		public GameObject Create()
		{
			if (mTemplate == null)
			{
				// For type UI and name Button the path is Prefabs/UI/Button. If loading fails,
				// mTemplate stays null, so the next call tries loading again.
				string path = "Prefabs/" + mType + "/" + mName;
				mTemplate = Resources.Load(path) as GameObject;

				if (mTemplate == null)
				{
					PhoenixDebug.LogError("[" + typeof(MyPooler).Name + "] Create() - could not find file \"" + path + "\"");
					return null;
				}
			}

			GameObject obj = GameObject.Instantiate(mTemplate);
			obj.SetActive(false);
			obj.name = mName;
			obj.transform.SetParent(mRootOccupied.transform, false);

			MyPoolObject poolObj = obj.GetComponent<MyPoolObject>();
			if (poolObj == null)
			{
				poolObj = obj.AddComponent<MyPoolObject>();
			}
			poolObj.SetData(mName, mType);

			mListOccupied.Add(obj);
			return obj;
		}
	}
}
