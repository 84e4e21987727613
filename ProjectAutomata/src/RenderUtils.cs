/*
 * Bakes Unity gradients into textures by sampling along the width, with one gradient for the whole
 * texture or one gradient per row.
 */
using UnityEngine;

namespace ProjectAutomata
{

	public static class RenderUtils
	{
		public static void		ToTexture	(this Gradient gradient, Texture2D outTex)
		{
			for (int x = 0; x < outTex.width; x++)
			{
				// t runs from 0 up to but not including 1; for example, x 63 of width 64 gives
				// 0.984. Pixels are only set here, and Apply is not called.
				float t = (float)x / outTex.width;
				Color c = gradient.Evaluate(t);
				for (int y = 0; y < outTex.height; y++)
				{
					outTex.SetPixel(x, y, c);	
				}
			}
		}
		
		public static void		ToTexture	(this Gradient[] gradients, Texture2D outTex)
		{
			for (int x = 0; x < outTex.width; x++)
			{
				float t = (float)x / outTex.width;
				for (int y = 0; y < outTex.height; y++)
				{
					// Row y uses gradients[y], so the array needs at least outTex.height entries.
					Color c = gradients[y].Evaluate(t);
					outTex.SetPixel(x, y, c);	
				}
			}
		}
	}
}
