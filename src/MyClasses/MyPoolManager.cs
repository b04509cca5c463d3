/*
 * Hands out pooled GameObjects by name through one lazily created manager object, which keeps one
 * MyPooler per name. On the first request for, say, Button of type UI, it finds or creates a child
 * UI under the manager and Button_Free and Button_Occupied under that, registers a pooler, then
 * repeats the request, which now takes the registered path. A returned object finds its pooler
 * through its MyPoolObject name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyClasses
{
	public class MyPoolManager : MonoBehaviour
	{
		private static object mSingletonLock = new object();
		private static MyPoolManager mInstance = null;

		public enum EPoolType
		{
			UI,
			Particle,
			Audio,
			Character,
		}

		/// <summary>
		/// The key is the name alone, so the type passed with a later request for a known name is
		/// ignored.
		/// </summary>
		private Dictionary<string, MyPooler> mDicPooler = new Dictionary<string, MyPooler>();

		public static MyPoolManager Instance
		{
			get
			{
				if (mInstance == null)
				{
					lock (mSingletonLock)
					{
						if (mInstance == null)
						{
							GameObject obj = new GameObject();
							obj.name = "PoolManager";
							mInstance = obj.AddComponent<MyPoolManager>();
						}
					}
				}

				return mInstance;
			}
		}

		public static void DestroyInstance()
		{
			// Only the static reference is cleared, and the next Instance access creates a new
			// PoolManager object.
			mInstance = null;
		}

		#region Public
		public GameObject Use(string name, EPoolType type, bool isForceCreate = false)
		{
			if (mDicPooler.ContainsKey(name))
			{
				// isForceCreate instantiates a new copy even when free ones exist.
				if (isForceCreate)
				{
					return mDicPooler[name].Create();
				}
				else
				{
					return mDicPooler[name].Use();
				}
			}
			else
			{
				GameObject gTypeRoot = MyUtilities.FindChildObject(gameObject, type.ToString());
				if (gTypeRoot == null)
				{
					gTypeRoot = new GameObject(type.ToString());
					gTypeRoot.transform.SetParent(transform, false);
				}

				GameObject rootFree, rootOccupied;

				rootFree = MyUtilities.FindChildObject(gTypeRoot, name + "_Free");
				if (rootFree == null)
				{
					rootFree = new GameObject(name + "_Free");
					rootFree.transform.SetParent(gTypeRoot.transform, false);
				}

				rootOccupied = MyUtilities.FindChildObject(gTypeRoot, name + "_Occupied");
				if (rootOccupied == null)
				{
					rootOccupied = new GameObject(name + "_Occupied");
					rootOccupied.transform.SetParent(gTypeRoot.transform, false);
				}

				mDicPooler.Add(name, new MyPooler(name, type, rootFree, rootOccupied));

				return Use(name, type, isForceCreate);
			}
		}

		public void Return(GameObject obj)
		{
			if (obj != null)
			{
				MyPoolObject poolObj = obj.GetComponent<MyPoolObject>();

				if (poolObj != null && mDicPooler.ContainsKey(poolObj.Name))
				{
					mDicPooler[poolObj.Name].Return(obj);
				}
			}
		} 
		#endregion
	}
}
