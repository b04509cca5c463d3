using System;
using System.Collections.Generic;

namespace MyClasses
{
	/// <summary>
	/// Maps an event number to its callbacks, which are invoked in registration order.
	/// </summary>
	public class MyEventEmitter
	{
		private Dictionary<int, List<Action<object>>> mEventData = new Dictionary<int, List<Action<object>>>();

		/// <summary>
		/// Register event-callback on mEventData dictionary.
		/// </summary>
		public void Register(int eventID, Action<object> callback)
		{
			if (!mEventData.ContainsKey(eventID))
			{
				mEventData[eventID] = new List<Action<object>>();
			}

			// The same callback may be added more than once and is then invoked once per
			// registration.
			mEventData[eventID].Add(callback);
		}

		/// <summary>
		/// Remove entire event from mEventData dictionary.
		/// </summary>
		public void Unregister(int eventID)
		{
			if (mEventData.ContainsKey(eventID))
			{
				mEventData.Remove(eventID);
			}
		}

		/// <summary>
		/// Remove one event-callback from mEventData dictionary.
		/// </summary>
		public void Unregister(int eventID, Action<object> callback)
		{
			if (mEventData.ContainsKey(eventID))
			{
				// List.Remove drops only the first matching registration.
				mEventData[eventID].Remove(callback);
			}
		}

		/// <summary>
		/// Unregister all event on mEventData dictionary.
		/// </summary>
		public void UnregisterAll()
		{
			mEventData.Clear();
		}

		/// <summary>
		/// Invoke all callbacks registered for an event.
		/// </summary>
		public void Emit(int eventID, object param)
		{
			if (mEventData.ContainsKey(eventID))
			{
				// A copy is walked, so callbacks added or removed during this emit take effect from
				// the next one.
				var list = new List<Action<object>>(mEventData[eventID]);
				for (int i = 0, n = list.Count; i < n; ++i)
				{
					list[i].Invoke(param);
				}
			}
		}
	}
}
