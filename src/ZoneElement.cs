using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One object of a SpriteZone: a unit, body, trail, base, objective or level child. The zone fills
/// the first four fields before its setup callback runs; GameController keeps the rest.
/// </summary>
public class ZoneElement {
	/// <summary>Root of the element; its localPosition is in zone units.</summary>
	public Transform Root;
	/// <summary>Kind: IASO, RASO, KILL, BASE, GPO, TWG, or a level child's name "&lt;n&gt;_...".</summary>
	public string Kind = "";
	/// <summary>The root's SpriteRenderer; null when the root has none.</summary>
	public SpriteRenderer Renderer;
	/// <summary>The owning zone (overlay_position, overlay_radius).</summary>
	public SpriteZone Zone;

	public SpriteAnimator Animator;
	public SpriteRenderer WeaponRenderer;
	public SpriteRenderer IconRenderer;
	public Transform Rotor;
	public Transform Muzzle;
	public SpriteRenderer MuzzleRenderer;
	public bool MuzzleShown;
	public Rigidbody2D Rigidbody;
	public SpriteRenderer FlagRenderer;
	public SpriteRenderer BombRenderer;
	public SpriteRenderer CrossRenderer;

	/// <summary>Shot queue {slot, angle, distance, hitX, hitY}.</summary>
	public List<float[]> ShotQueue = new List<float[]>();
	public float Timer;
	public bool ShotPending;
	public WeaponData ShotWeapon;
	public int ShotMod;
	public float ShotDistance;
	public float ShotAngle;
	public int Team = -1;
	public bool WasMoving;
	public bool Visible;
	public int Character = -1;
	public string WeaponKey;
	public bool Flip;
	public bool Throwing;
	public int IdleFrame = -1;
	/// <summary>Last weapon slot; -1 so the first slot seen plays no switch.</summary>
	public int LastWeaponSlot = -1;
	public float StartTime;
	public int SwitchFrame = -1;
	public float SwitchSoundTime;
	public float FootstepTime;
	/// <summary>Current animation name; "" because its Length is read.</summary>
	public string CurrentAnimation = "";
	public Vector2 TrailDelta;
	public Vector2 TrailFrom;
}
