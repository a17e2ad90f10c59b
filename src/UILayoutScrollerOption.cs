/*
 * Names four edges, numbered from one, so a default zero matches none.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public enum UILayoutScrollerOption
{ 
	Top = 1, 
	Bottom = 2, 
	Left = 3,
	Right = 4, 
}
