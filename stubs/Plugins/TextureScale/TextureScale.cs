// Stand-in for the TextureScale helper (a community script that rescales a texture in place). The
// engine stand-in draws nothing and keeps no pixels worth filtering, so scaling sets the size.
using UnityEngine;

public static class TextureScale
{
	public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
	{
		if (texture == null || newWidth <= 0 || newHeight <= 0) {
			return;
		}
		texture.Resize(newWidth, newHeight);
		texture.Apply();
	}
}
