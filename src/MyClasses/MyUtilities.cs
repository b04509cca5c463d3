using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MyClasses
{
	/// <summary>
	/// Object lookups by name, file hashing and debug drawing.
	/// </summary>
	public static class MyUtilities
	{
		private const int DEBUG_SEGMENTS_PER_CIRCLE = 32;

		#region Find
		/// <summary>
		/// A root GameObject of the active scene, active or not; null when there is none.
		/// </summary>
		public static GameObject FindRootObject(string name)
		{
			GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
			for (int i = 0; i < roots.Length; i++)
			{
				if (roots[i].name == name)
				{
					return roots[i];
				}
			}
			return null;
		}

		/// <summary>
		/// A descendant of parent with this name, inactive ones included, searched level by level
		/// so the shallowest match wins. A null parent gives null.
		/// </summary>
		public static GameObject FindChildObject(GameObject parent, string name)
		{
			if (parent == null)
			{
				return null;
			}

			Queue<Transform> queue = new Queue<Transform>();
			queue.Enqueue(parent.transform);
			while (queue.Count > 0)
			{
				Transform current = queue.Dequeue();
				int count = current.childCount;
				for (int i = 0; i < count; i++)
				{
					Transform child = current.GetChild(i);
					if (child.name == name)
					{
						return child.gameObject;
					}
					queue.Enqueue(child);
				}
			}
			return null;
		}

		/// <summary>
		/// An object under root by name or by path ("Buttons/Ok": each part is searched below the
		/// one before). A null root gives null.
		/// </summary>
		public static GameObject FindObject(GameObject root, string name)
		{
			GameObject current = root;
			string[] parts = name.Split('/');
			for (int i = 0; i < parts.Length && current != null; i++)
			{
				current = FindChildObject(current, parts[i]);
			}
			return current;
		}
		#endregion

		#region Hash
		/// <summary>
		/// The MD5 of the file's contents as lower-case hex.
		/// </summary>
		public static string HashMD5Hex(string filePath)
		{
			using (MD5 md5 = MD5.Create())
			using (FileStream stream = File.OpenRead(filePath))
			{
				byte[] hash = md5.ComputeHash(stream);
				StringBuilder builder = new StringBuilder(hash.Length * 2);
				for (int i = 0; i < hash.Length; i++)
				{
					builder.Append(hash[i].ToString("x2"));
				}
				return builder.ToString();
			}
		}
		#endregion

		#region Debug Draw
		public static void DrawDebugLine(Vector3 from, Vector3 to, Color color, float duration)
		{
			Debug.DrawLine(from, to, color, duration);
		}

		public static void DrawDebugLine(Vector3 start, Vector3 direction, float length, Color color, float duration)
		{
			Debug.DrawLine(start, start + direction.normalized * length, color, duration);
		}

		/// <summary>
		/// A full circle in the plane whose normal is given.
		/// </summary>
		public static void DrawDebugCircle(Vector3 center, Vector3 normal, float radius, Color color, float duration)
		{
			Vector3 axisU, axisV;
			_GetPlaneAxes(normal, _AnyPerpendicular(normal), out axisU, out axisV);
			_DrawArc(center, axisU, axisV, radius, 360.0f, color, duration);
		}

		/// <summary>
		/// An arc in the plane whose normal is given, starting in the direction "from" and turning
		/// angle degrees about the normal.
		/// </summary>
		public static void DrawDebugArc(Vector3 center, Vector3 normal, Vector3 from, float radius, float angle, Color color, float duration)
		{
			Vector3 axisU, axisV;
			_GetPlaneAxes(normal, from, out axisU, out axisV);
			_DrawArc(center, axisU, axisV, radius, angle, color, duration);
		}

		private static void _DrawArc(Vector3 center, Vector3 axisU, Vector3 axisV, float radius, float angle, Color color, float duration)
		{
			int segments = Math.Max(1, (int)Math.Ceiling(DEBUG_SEGMENTS_PER_CIRCLE * Math.Abs(angle) / 360.0f));
			float step = angle * Mathf.Deg2Rad / segments;
			Vector3 previous = center + axisU * radius;
			for (int i = 1; i <= segments; i++)
			{
				float a = step * i;
				Vector3 next = center + (axisU * Mathf.Cos(a) + axisV * Mathf.Sin(a)) * radius;
				Debug.DrawLine(previous, next, color, duration);
				previous = next;
			}
		}

		/// <summary>
		/// Two unit axes of the plane with this normal: U along "from" projected onto the plane,
		/// V a quarter turn further.
		/// </summary>
		private static void _GetPlaneAxes(Vector3 normal, Vector3 from, out Vector3 axisU, out Vector3 axisV)
		{
			Vector3 n = normal.normalized;
			axisU = (from - n * Vector3.Dot(from, n)).normalized;
			if (axisU == Vector3.zero)
			{
				axisU = _AnyPerpendicular(n);
			}
			axisV = Vector3.Cross(n, axisU).normalized;
		}

		private static Vector3 _AnyPerpendicular(Vector3 normal)
		{
			Vector3 n = normal.normalized;
			Vector3 other = Math.Abs(n.y) < 0.9f ? Vector3.up : Vector3.right;
			return Vector3.Cross(n, other).normalized;
		}
		#endregion
	}
}
