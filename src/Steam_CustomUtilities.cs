/*
 * Converts a Steam image handle into a centred-pivot Unity sprite. It returns null when Steam is
 * not initialized, when the handle is not positive, or when the reported width or height is zero.
 */
using Steamworks;
using UnityEngine;

/// <summary>
/// Utilities for steam functionality
/// </summary>
public class Steam_CustomUtilities {


	/// <summary>
	/// Get avatar as a sprite with avatarInt as int
	/// </summary>
	public static Sprite GetPeronaAvatar(int avatarInt) {

		if (SteamManager.Initialized && avatarInt > 0) {
			uint imageWidth;
			uint imageHeight;
			SteamUtils.GetImageSize(avatarInt, out imageWidth, out imageHeight);

			if (imageWidth > 0 && imageHeight > 0) {
				// RGBA uses four bytes per pixel, so a 64×64 image needs 16,384 bytes.
				int imageDataSize = (int)imageWidth * (int)imageHeight * 4;
				byte[] Image = new byte[imageDataSize];

				SteamUtils.GetImageRGBA(avatarInt, Image, imageDataSize);

				Texture2D avatar = new Texture2D((int)imageWidth, (int)imageHeight, TextureFormat.RGBA32, false);
				avatar.LoadRawTextureData(Image);
				avatar.Apply();

				return Sprite.Create(avatar, new Rect(0, 0, imageWidth, imageHeight), new Vector2(0.5f, 0.5f));
			}
		}

		return null;
	}




}
