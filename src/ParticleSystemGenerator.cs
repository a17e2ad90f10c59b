using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns effect prefabs (from the pool) as children at zone positions; each is returned after
/// Lifetime seconds. A tracer is a short-lived effect at its origin turned to its angle.
/// </summary>
public class ParticleSystemGenerator : MonoBehaviour {
	const float Lifetime = 1;

	List<ParticleSystemElement> effects = new List<ParticleSystemElement>();

	public void ClearEffects() {
		foreach(ParticleSystemElement effect in effects) Remove(effect);
		effects = new List<ParticleSystemElement>();
	}

	public ParticleSystemElement SpawnEffect(string resource, Vector2 pos, Vector3 euler, float scale) {
		ParticleSystemElement effect = new ParticleSystemElement();
		GameObject instance = Resourcer.GetGameObject(resource, true);
		effect.blank = !instance;
		if(effect.blank) instance = new GameObject(resource);
		effect.ct = instance.transform;
		effect.ct.SetParent(transform);
		effect.ct.localPosition = pos;
		effect.ct.localEulerAngles = euler;
		effect.ct.localScale = new Vector3(scale, scale, scale);
		effect.end = Time.time + Lifetime;
		effects.Add(effect);
		return effect;
	}

	/// <summary>The tracer's widths, length and speed only shape art there is none of.</summary>
	public void SpawnTracer(string resource, int a, float angle, Vector2 origin, float length, int b, int c) {
		SpawnEffect(resource, origin, new Vector3(0, 0, angle), 1f);
	}

	void Remove(ParticleSystemElement effect) {
		if(effect.blank) Destroy(effect.ct.gameObject);
		else Resourcer.CacheGameObject(effect.ct.gameObject);
	}

	public virtual void Update() {
		for(int i = effects.Count - 1; i >= 0; i --) {
			if(Time.time < effects[i].end) continue;
			Remove(effects[i]);
			effects.RemoveAt(i);
		}
	}
}
