/*
 * Edit-mode component storing a level ID and a width and height in blocks.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Level : MonoBehaviour {
	public int LevelID = 0;
	public int LevelWidthBlocks = 12;
	public int LevelHeightBlocks = 4;
}
