using System.Collections.Generic;

/// <summary>
/// A remote unit.
/// </summary>
public class RASO : ASO {
	/// <summary>Frame counter at the last update; a stale one means the unit is gone.</summary>
	public int _96254044;
	/// <summary>Visibility: 0 or 1 shown, 2 hidden.</summary>
	public int _76277622;
	/// <summary>Per action kind (1 shots, 2 grenade): action id to Time.unscaledTime.</summary>
	public Dictionary<int, Dictionary<int, float>> _10178390 = new Dictionary<int, Dictionary<int, float>>();
}
