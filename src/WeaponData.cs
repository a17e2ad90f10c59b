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
	public int _87311001;
	public int _63661001;
	public int _87311002;
	public int _63661002;
	/// <summary>Automatic; false needs a new press per shot.</summary>
	public bool _23966572;
	/// <summary>Magazine size.</summary>
	public int _46989245;
	/// <summary>Damage per hit.</summary>
	public int damage;
	/// <summary>Fire delay in ms.</summary>
	public int _52119441;
	/// <summary>Range in zone units.</summary>
	public int _24721784;
	/// <summary>Reload time in ms.</summary>
	public int reload;
	/// <summary>Spread in degrees, and pellets per shot.</summary>
	public int _38679819;
	public int _43548835;
	/// <summary>Chance of showing the muzzle-flash sprite on a visible shot.</summary>
	public float _45594317;
	/// <summary>Shot effect name under FX/ ("" for Shot_1).</summary>
	public string _03995366;
	/// <summary>Impact effect variant and silencer sound variant.</summary>
	public int _14224508;
	public int _89811802;
	/// <summary>Muzzle sprite position and scale in rotor space.</summary>
	public Vector3 _00185259 = new Vector3(0, 3.6f, 0);
	public Vector3 _74437196 = new Vector3(1, 1, 1);

	/// <summary>A14 and A15 are read by nothing.</summary>
	public WeaponData(string name, int mod1Type, int mod1Value, int mod2Type, int mod2Value, bool automatic, int magazine, int damage, int fireDelay, int range, int reload, int spread, int pellets, int a14, float a15, float flashChance, string shotEffect, int impact, int silencerSound) {
		this.name = name;
		_87311001 = mod1Type;
		_63661001 = mod1Value;
		_87311002 = mod2Type;
		_63661002 = mod2Value;
		_23966572 = automatic;
		_46989245 = magazine;
		this.damage = damage;
		_52119441 = fireDelay;
		_24721784 = range;
		this.reload = reload;
		_38679819 = spread;
		_43548835 = pellets;
		_45594317 = flashChance;
		_03995366 = shotEffect;
		_14224508 = impact;
		_89811802 = silencerSound;
	}
}
