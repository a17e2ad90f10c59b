/// <summary>
/// What local (IASO) and remote (RASO) units share. Positions are zone units; the facing is in
/// degrees, 0 up and clockwise; slot 1 is the primary weapon, 2 the secondary.
/// </summary>
public class ASO {
	public ZoneElement _00061921;
	/// <summary>Unit id.</summary>
	public int _17197818;
	public UnityEngine.Vector2 _40925962;
	public float _74893081;
	/// <summary>Team and character (class).</summary>
	public int _70887907;
	public int _45679673;
	/// <summary>Weapon lock: 1 primary, 2 secondary, 3 both.</summary>
	public int _24273821;
	/// <summary>Active slot.</summary>
	public int _29542676;
	/// <summary>Primary: index, mod, weapon.</summary>
	public int _59984332;
	public int _85822045;
	public WeaponData _30761725;
	/// <summary>Secondary: index, mod, weapon.</summary>
	public int _75337802;
	public int _14988391;
	public WeaponData _14405207;
	/// <summary>Active: weapon, index, mod, modification type and value.</summary>
	public WeaponData _22439624;
	public int _43537750;
	public int _22311858;
	public int _49879799;
	public int _71184453;
}
