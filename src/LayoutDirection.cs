/// <summary>
/// Serializable layout axis; Horizontal is the zero value and default.
/// </summary>
[System.Serializable]
public enum LayoutDirection {
	Horizontal = 0,
	Vertical = 1,
}
