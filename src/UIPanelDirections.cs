/*
 * Six panel direction options, numbered from one; zero matches no member.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

[System.Serializable]
public enum UIPanelDirections
{	
	Up = 1,
	Down = 2,
	Left = 3,
	Right = 4,
	InPlace = 5,
	InPlaceTransition = 6,
}
