// NGUI helpers.
public static class UtilForNGUI
{
	// shows the sprite by name, else the default one; hides the widget when there is neither
	public static void SetSprite(UISprite sprite, string spriteName, string defaultSpriteName = null)
	{
		if (sprite == null)
			return;

		string name = string.IsNullOrEmpty(spriteName) ? defaultSpriteName : spriteName;
		sprite.spriteName = name ?? string.Empty;
		sprite.enabled = string.IsNullOrEmpty(name) == false;
	}
}
