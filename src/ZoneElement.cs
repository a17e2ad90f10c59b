using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One object of a SpriteZone: a unit, body, trail, base, objective or level child. The zone fills
/// the first four fields before its setup callback runs; GameController keeps the rest.
/// </summary>
public class ZoneElement {
	/// <summary>Root of the element; its localPosition is in zone units.</summary>
	public Transform _74143820;
	/// <summary>Kind: IASO, RASO, KILL, BASE, GPO, TWG, or a level child's name "&lt;n&gt;_...".</summary>
	public string _96202092 = "";
	/// <summary>The root's SpriteRenderer; null when the root has none.</summary>
	public SpriteRenderer _15057619;
	/// <summary>The owning zone (overlay_position, overlay_radius).</summary>
	public SpriteZone _86312923;

	public SpriteAnimator _94432408;
	public SpriteRenderer _98842596;
	public SpriteRenderer _20963270;
	public Transform _29056560;
	public Transform _94956424;
	public SpriteRenderer _98567325;
	public bool _35200170;
	public Rigidbody2D _85733656;
	public SpriteRenderer _31605573;
	public SpriteRenderer _94789019;
	public SpriteRenderer _18765306;

	/// <summary>Shot queue {slot, angle, distance, hitX, hitY}.</summary>
	public List<float[]> _64335602 = new List<float[]>();
	public float _39112654;
	public bool _70932239;
	public WeaponData _03174264;
	public int _22480735;
	public float _93456038;
	public float _22906699;
	public int _23144597 = -1;
	public bool _14887350;
	public bool _52127218;
	public int _68767563 = -1;
	public string _16587075;
	public bool _94188115;
	public bool _59630083;
	public int _42314753 = -1;
	/// <summary>Last weapon slot; -1 so the first slot seen plays no switch.</summary>
	public int _02423941 = -1;
	public float _62308334;
	public int _01390494 = -1;
	public float _32449947;
	public float _09215991;
	/// <summary>Current animation name; "" because its Length is read.</summary>
	public string _84224429 = "";
	public Vector2 _86606019;
	public Vector2 _78417821;
}
