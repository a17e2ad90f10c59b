using System.Collections.Generic;

/// <summary>
/// The local unit.
/// </summary>
public class IASO : ASO {
	/// <summary>Health.</summary>
	public int _07108892;
	/// <summary>Spawn id; a new one snaps the position.</summary>
	public int _38055034;
	/// <summary>Primary ammo and magazine size; then the same for the secondary.</summary>
	public int _71749948;
	public int _71740008;
	public int _36319339;
	public int _36310009;
	/// <summary>Reload id; -1 when not reloading.</summary>
	public int _03938312 = -1;
	public float _58448154;
	/// <summary>Pending shot and grenade commands by command id: [0] send count, then packet bytes.</summary>
	public Dictionary<int, List<int>> _04774492 = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> _09439728 = new Dictionary<int, List<int>>();
	/// <summary>Encoded shot angles of the current batch, and its slot.</summary>
	public List<int> _20418654 = new List<int>();
	public int _70733865;
	/// <summary>A grenade throw is in progress.</summary>
	public bool _35998479;
	/// <summary>Equipment: 3 smoke, 4 stronger grenade, 6 activatable, 0 none.</summary>
	public int _48763094;
	/// <summary>Time.time when equipment 6 was activated; 0 inactive.</summary>
	public float _57004716;
	/// <summary>Grenade count.</summary>
	public int _51367016;
	/// <summary>Next time firing, and throwing a grenade, is allowed.</summary>
	public float _84219646;
	public float _11671004;
	/// <summary>Armed follow-up shots (type-4 mod).</summary>
	public int _71227601;
}
