/*
 * Ten screen modes in landscape and portrait pairs, numbered from one, so a default zero matches
 * none.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

[System.Serializable]
public enum ScreenMode
{
	Landscape1000 = 1,
	Portrait1000 = 2,
	Landscape700 = 3,
	Portrait700 = 4,
	Landscape500 = 5,
	Portrait500 = 6,
	Landscape350 = 7,
	Portrait350 = 8,
	MinimalLandscape = 9,
	MinimalPortrait = 10,
}
