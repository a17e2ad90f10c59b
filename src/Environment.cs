using UnityEngine;

/// <summary>
/// Clock and screen metrics. The start component calls Frame() once per frame; ScreenSize is in
/// UI pixels, the engine's screen pixels divided by PhysicalScreenScale.
/// </summary>
public static class Environment {
	/// <summary>
	/// Frames until ScreenSize is recomputed even if the engine's screen size did not change.
	/// </summary>
	public static int UpdateScreenSizeInFrames = 0;
	public static Vector2 ScreenSize { get; private set; } = Vector2.zero;
	public static bool ScreenSizeChanged { get; private set; } = false;
	/// <summary>
	/// Screen.dpi / 160 (the density of a baseline phone screen), at least 1.
	/// </summary>
	public static float PhysicalScreenScale { get; private set; } = 1;

	static int width = 0;
	static int height = 0;

	public static int EpochTime() => (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

	public static void Frame() {
		bool due = UpdateScreenSizeInFrames > 0 && -- UpdateScreenSizeInFrames == 0;
		ScreenSizeChanged = due || Screen.width != width || Screen.height != height;
		if(!ScreenSizeChanged) return;
		width = Screen.width;
		height = Screen.height;
		PhysicalScreenScale = Mathf.Max(Screen.dpi / 160, 1);
		ScreenSize = new Vector2(width / PhysicalScreenScale, height / PhysicalScreenScale);
	}
}
