/// <summary>
/// The loaded sprite animation data; Resourcer.UnloadAll drops the cached Asset.
/// </summary>
public class SpriteAnimationAsset {
	public static SpriteAnimationAsset Asset = null;
}
