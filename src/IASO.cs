using System.Collections.Generic;

/// <summary>
/// The local unit.
/// </summary>
public class IASO : ASO {
	/// <summary>Health.</summary>
	public int Health;
	/// <summary>Spawn id; a new one snaps the position.</summary>
	public int SpawnId;
	/// <summary>Primary ammo and magazine size; then the same for the secondary.</summary>
	public int PrimaryAmmo;
	public int PrimaryCapacity;
	public int SecondaryAmmo;
	public int SecondaryCapacity;
	/// <summary>Reload id; -1 when not reloading.</summary>
	public int ReloadId = -1;
	public float ReloadStartTime;
	/// <summary>Pending shot and grenade commands by command id: [0] send count, then packet bytes.</summary>
	public Dictionary<int, List<int>> PendingShots = new Dictionary<int, List<int>>();
	public Dictionary<int, List<int>> PendingGrenades = new Dictionary<int, List<int>>();
	/// <summary>Encoded shot angles of the current batch, and its slot.</summary>
	public List<int> ShotBatch = new List<int>();
	public int ShotBatchSlot;
	/// <summary>A grenade throw is in progress.</summary>
	public bool Throwing;
	/// <summary>Equipment: 3 smoke, 4 stronger grenade, 6 activatable, 0 none.</summary>
	public int Equipment;
	/// <summary>Time.time when equipment 6 was activated; 0 inactive.</summary>
	public float EquipmentActivationTime;
	/// <summary>Grenade count.</summary>
	public int GrenadeCount;
	/// <summary>Next time firing, and throwing a grenade, is allowed.</summary>
	public float NextFireTime;
	public float NextThrowTime;
	/// <summary>Armed follow-up shots (type-4 mod).</summary>
	public int FollowUpShots;
}
