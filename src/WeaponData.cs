using UnityEngine;

/// <summary>
/// One weapon of Game's catalog (Game.c_load). Mod types: 1 adds to the magazine, 3 is a silencer,
/// 4 arms follow-up shots, 5 shortens the fire delay.
/// </summary>
public class WeaponData {
	/// <summary>Catalog key ("P1_1".."S4_5"), set by Game after construction.</summary>
	public string p;
	public string name;
	/// <summary>Mod 1 and mod 2: type and value.</summary>
	public int mod1Type;
	public int mod1Value;
	public int mod2Type;
	public int mod2Value;
	/// <summary>Automatic; false needs a new press per shot.</summary>
	public bool automatic;
	/// <summary>Magazine size.</summary>
	public int magazine;
	/// <summary>Damage per hit.</summary>
	public int damage;
	/// <summary>Fire delay in ms.</summary>
	public int fireDelay;
	/// <summary>Range in zone units.</summary>
	public int range;
	/// <summary>Reload time in ms.</summary>
	public int reload;
	/// <summary>Spread in degrees, and pellets per shot.</summary>
	public int spread;
	public int pellets;
	/// <summary>Chance of showing the muzzle-flash sprite on a visible shot.</summary>
	public float flashChance;
	/// <summary>Shot effect name under FX/ ("" for Shot_1).</summary>
	public string shotEffect;
	/// <summary>Impact effect variant and silencer sound variant.</summary>
	public int impact;
	public int silencerSound;
	/// <summary>Muzzle sprite position and scale in rotor space.</summary>
	public Vector3 muzzlePosition = new Vector3(0, 3.6f, 0);
	public Vector3 muzzleScale = new Vector3(1, 1, 1);

	/// <summary>A14 and A15 are read by nothing.</summary>
	public WeaponData(string name, int mod1Type, int mod1Value, int mod2Type, int mod2Value, bool automatic, int magazine, int damage, int fireDelay, int range, int reload, int spread, int pellets, int a14, float a15, float flashChance, string shotEffect, int impact, int silencerSound) {
		this.name = name;
		this.mod1Type = mod1Type;
		this.mod1Value = mod1Value;
		this.mod2Type = mod2Type;
		this.mod2Value = mod2Value;
		this.automatic = automatic;
		this.magazine = magazine;
		this.damage = damage;
		this.fireDelay = fireDelay;
		this.range = range;
		this.reload = reload;
		this.spread = spread;
		this.pellets = pellets;
		this.flashChance = flashChance;
		this.shotEffect = shotEffect;
		this.impact = impact;
		this.silencerSound = silencerSound;
	}
}
