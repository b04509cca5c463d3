using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MyClasses
{
	/// <summary>
	/// Moves the ScrollRect on this object (or below it) back to its start: the top, and the left
	/// edge.
	/// </summary>
	public class MyUGUIScrollView : MonoBehaviour
	{
		private Coroutine mMoving;

		/// <summary>
		/// Glides there over duration seconds; a zero duration, or an inactive object, jumps at
		/// once. A new call replaces a move still running.
		/// </summary>
		public void MoveToStart(float duration)
		{
			ScrollRect scrollRect = GetComponentInChildren<ScrollRect>(true);
			if (scrollRect == null)
			{
				return;
			}

			if (mMoving != null)
			{
				StopCoroutine(mMoving);
				mMoving = null;
			}

			if (duration <= 0 || !gameObject.activeInHierarchy)
			{
				_SetPosition(scrollRect, 0, 1);
				return;
			}
			mMoving = StartCoroutine(_MoveToStart(scrollRect, duration));
		}

		private IEnumerator _MoveToStart(ScrollRect scrollRect, float duration)
		{
			float fromX = scrollRect.horizontalNormalizedPosition;
			float fromY = scrollRect.verticalNormalizedPosition;
			float time = 0;
			while (time < duration)
			{
				time += Time.unscaledDeltaTime;
				float t = Mathf.Clamp01(time / duration);
				_SetPosition(scrollRect, Mathf.Lerp(fromX, 0, t), Mathf.Lerp(fromY, 1, t));
				yield return null;
			}
			mMoving = null;
		}

		private static void _SetPosition(ScrollRect scrollRect, float x, float y)
		{
			if (scrollRect.horizontal)
			{
				scrollRect.horizontalNormalizedPosition = x;
			}
			if (scrollRect.vertical)
			{
				scrollRect.verticalNormalizedPosition = y;
			}
		}
	}
}
