using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named persistent sound channels (an AudioSource on the object "Audio_&lt;name&gt;", made once) with volume
/// fades, and one-shot effects, which play only while Enabled.
/// </summary>
public static class AudioSystem {
	/// <summary>
	/// The master switch for effects (the one-shots).
	/// </summary>
	public static bool Enabled = true;

	static Dictionary<string, AudioSource> channels = new Dictionary<string, AudioSource>();
	static Dictionary<string, float> last_played = new Dictionary<string, float>();

	/// <summary>
	/// The channel of that name, made on first use.
	/// </summary>
	public static AudioSource Add(string name) {
		AudioSource source;
		if(channels.TryGetValue(name, out source) && source) return source;
		GameObject channel = new GameObject("Audio_" + name);
		source = channel.AddComponent<AudioSource>();
		channel.AddComponent<AudioFade>().source = source;
		channels[name] = source;
		return source;
	}

	/// <summary>
	/// Plays the channel (if it is not playing) and fades it in to full volume over sec seconds.
	/// </summary>
	public static void Fade(string name, float sec) {
		AudioSource source = Add(name);
		if(!source.isPlaying) source.Play();
		StartFade(source, 1, sec);
	}

	/// <summary>
	/// Fades the channel to 0 over sec seconds, then stops it.
	/// </summary>
	public static void FadeOut(string name, float sec) => StartFade(Add(name), 0, sec);

	/// <summary>
	/// Plays a clip once at volume, unless effects are off or the same clip started less than minInterval
	/// seconds ago. Each clip has its own channel.
	/// </summary>
	public static void PlayEffect(string resource, float volume, float minInterval) {
		if(!Enabled) return;
		if(last_played.ContainsKey(resource) && Time.time - last_played[resource] < minInterval) return;
		AudioClip clip = Resourcer.GetAudioClip(resource, 1u);
		if(clip == null) return;
		last_played[resource] = Time.time;
		AudioSource source = Add(resource);
		source.clip = clip;
		source.volume = volume;
		source.Play();
	}

	/// <summary>
	/// Plays a clip (of a pool of maxClipInstances) on the channel, fading in from 0 over fadeIn seconds.
	/// </summary>
	public static void PlayClip(string channel, string resource, uint maxClipInstances, float fadeIn) {
		AudioSource source = Add(channel);
		source.clip = Resourcer.GetAudioClip(resource, maxClipInstances);
		source.volume = 0;
		source.Play();
		StartFade(source, 1, fadeIn);
	}

	static void StartFade(AudioSource source, float target, float sec) {
		AudioFade fade = (AudioFade) source.gameObject.GetComponent(typeof(AudioFade));
		fade.target = target;
		fade.rate = sec > 0 ? 1 / sec : float.MaxValue;
	}
}

/// <summary>
/// Steps its channel's volume toward the target each frame, at rate volume per second; a fade that reaches 0
/// stops the channel.
/// </summary>
class AudioFade : MonoBehaviour {
	public AudioSource source;
	public float target;
	public float rate;

	void Update() {
		if(rate <= 0) return;
		source.volume = Mathf.MoveTowards(source.volume, target, rate * Time.deltaTime);
		if(source.volume != target) return;
		rate = 0;
		if(target == 0) source.Stop();
	}
}
