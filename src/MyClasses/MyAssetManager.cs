using UnityEngine;

namespace MyClasses
{
	/// <summary>
	/// Shared assets made once and reused.
	/// </summary>
	public static class MyAssetManager
	{
		private const string SHADER_2D_GRAYSCALE = "UI/Grayscale";

		private static Material m2DGrayScale;

		/// <summary>
		/// The UI material that draws a graphic in shades of grey (a disabled button). One
		/// material is made on first use and shared.
		/// </summary>
		public static Material Get2DGrayScale()
		{
			if (m2DGrayScale == null)
			{
				m2DGrayScale = new Material(Shader.Find(SHADER_2D_GRAYSCALE));
				m2DGrayScale.name = "2DGrayScale";
			}
			return m2DGrayScale;
		}
	}
}
