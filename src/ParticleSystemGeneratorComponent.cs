using UnityEngine;

public static class ParticleSystemGeneratorComponent {
	/// <summary>
	/// The ParticleSystemGenerator on the active object of that name, or null.
	/// </summary>
	public static ParticleSystemGenerator Get(string objectName) {
		GameObject found = GameObject.Find(objectName);
		return found ? (ParticleSystemGenerator)found.GetComponent(typeof(ParticleSystemGenerator)) : null;
	}
}
