/*
 * Marks an instance with the name and pool type its pooler set, so MyPoolManager.Return can route
 * it back to that pool.
 */
using UnityEngine;

namespace MyClasses
{
	public class MyPoolObject : MonoBehaviour
	{
		private string mName;
		private MyPoolManager.EPoolType mType;

		public string Name
		{
			get { return mName; }
		}

		public MyPoolManager.EPoolType Type
		{
			get { return mType; }
		}

		public void SetData(string name, MyPoolManager.EPoolType type)
		{
			mName = name;
			mType = type;
		}
	}
}
