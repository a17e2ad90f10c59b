using System;
using UnityEngine;

/// <summary>
/// One sheet: resource is its name without the leading "#", sprites its frames in order.
/// </summary>
[Serializable]
public class SpritePackageData {
	public string resource;
	public Sprite[] sprites;
}
