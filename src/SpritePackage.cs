using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the packed sprite sheets on the scene object "PackedSprites"; Resourcer reads it once
/// into its sprite library and destroys the holder.
/// </summary>
public class SpritePackage : MonoBehaviour {
	public List<SpritePackageData> content;
}
