// Game-wide constants.
public static class Define
{
	// damage label depths: a unit level is added, criticals draw above normals
	public const int	DEPTH_NORMAL			= 1000;
	public const int	DEPTH_CRITICAL			= 2000;

	// volumes before the player sets them (Popup_Setting's sliders start at 1 too)
	public const float	DEFAULT_BGM_VOLUME		= 1f;
	public const float	DEFAULT_SOUND_VOLUME	= 1f;
}
