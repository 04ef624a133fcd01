using UnityEngine;

namespace UnityLibrary.Helpers.NGUI
{
	/// <summary>
	/// Null-safe setters for NGUI widgets.
	/// </summary>
	public static class NGUIHelper
	{
		public static void SetLabel(this UILabel label, object text)
		{
			if (label != null)
			{
				label.text = text != null ? text.ToString() : string.Empty;
			}
		}

		/// <summary>
		/// Shows spriteName, or defaultSpriteName when spriteName is empty. True only when
		/// spriteName itself is shown.
		/// </summary>
		public static bool SetSprite(this UISprite sprite, string spriteName, string defaultSpriteName = null)
		{
			if (sprite == null)
			{
				return false;
			}
			var found = !string.IsNullOrEmpty(spriteName);
			var name = found ? spriteName : defaultSpriteName;
			if (!string.IsNullOrEmpty(name))
			{
				sprite.spriteName = name;
			}
			return found;
		}

		/// <summary>
		/// Shows spriteName (when not empty), sized to the sprite when makePixelPerfect.
		/// </summary>
		public static bool SetSprite(this UISprite sprite, string spriteName, bool makePixelPerfect)
		{
			var found = SetSprite(sprite, spriteName);
			if (found && makePixelPerfect)
			{
				sprite.MakePixelPerfect();
			}
			return found;
		}

		public static void SetButtonEnabled(this UIButton button, bool enabled)
		{
			if (button != null)
			{
				button.isEnabled = enabled;
			}
		}

		public static void SetTexture(this UITexture uiTexture, Texture texture)
		{
			if (uiTexture != null)
			{
				uiTexture.mainTexture = texture;
			}
		}
	}
}
