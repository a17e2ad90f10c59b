using UnityEngine;

/// <summary>
/// One effect of a ParticleSystemGenerator, alive until end (Time.time).
/// </summary>
public class ParticleSystemElement {
	public Transform ct;
	internal float end;
	/// <summary>Made blank because the resource is missing: destroyed, not pooled.</summary>
	internal bool blank;
}
