/// <summary>
/// Nine serializable anchor positions numbered 1 to 9, row by row from top-left.
/// </summary>
[System.Serializable]
public enum AnchorMode {
	LeftTop = 1,
	MiddleTop = 2,
	RightTop = 3,
	LeftMiddle = 4,
	Middle = 5,
	RightMiddle = 6,
	LeftBottom = 7,
	MiddleBottom = 8,
	RightBottom = 9,
}
