/// <summary>
/// Serializable aspect ratio mode; Flexible is the zero value and default.
/// </summary>
[System.Serializable]
public enum AspectRatioType {
	Flexible = 0,
	HeightByWidth = 1,
	WidthByHeight = 2,
}
