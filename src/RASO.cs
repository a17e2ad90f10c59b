using System.Collections.Generic;

/// <summary>
/// A remote unit.
/// </summary>
public class RASO : ASO {
	/// <summary>Frame counter at the last update; a stale one means the unit is gone.</summary>
	public int LastUpdateFrame;
	/// <summary>Visibility: 0 or 1 shown, 2 hidden.</summary>
	public int Visibility;
	/// <summary>Per action kind (1 shots, 2 grenade): action id to Time.unscaledTime.</summary>
	public Dictionary<int, Dictionary<int, float>> ActionTimes = new Dictionary<int, Dictionary<int, float>>();
}
