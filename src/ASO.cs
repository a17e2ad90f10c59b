/// <summary>
/// What local (IASO) and remote (RASO) units share. Positions are zone units; the facing is in
/// degrees, 0 up and clockwise; slot 1 is the primary weapon, 2 the secondary.
/// </summary>
public class ASO {
	public ZoneElement Element;
	/// <summary>Unit id.</summary>
	public int UnitId;
	public UnityEngine.Vector2 Position;
	public float Angle;
	/// <summary>Team and character (class).</summary>
	public int Team;
	public int Character;
	/// <summary>Weapon lock: 1 primary, 2 secondary, 3 both.</summary>
	public int WeaponLock;
	/// <summary>Active slot.</summary>
	public int WeaponSlot;
	/// <summary>Primary: index, mod, weapon.</summary>
	public int PrimaryId;
	public int PrimaryMod;
	public WeaponData Primary;
	/// <summary>Secondary: index, mod, weapon.</summary>
	public int SecondaryId;
	public int SecondaryMod;
	public WeaponData Secondary;
	/// <summary>Active: weapon, index, mod, modification type and value.</summary>
	public WeaponData Weapon;
	public int WeaponId;
	public int WeaponMod;
	public int ModType;
	public int ModValue;
}
