using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lookups of scene objects by name. FindChild looks at direct children only; the other lookups
/// search the whole subtree.
/// </summary>
public static class Stage {
	public static GameObject FindChild(GameObject parent, string name) {
		Transform child = parent.transform.Find(name);
		return child ? child.gameObject : null;
	}

	/// <summary>
	/// Depth first: a child's subtree is searched before its next sibling. The root itself is not
	/// matched.
	/// </summary>
	public static GameObject FindChildRecursively(GameObject root, string name) {
		Transform parent = root.transform;
		int count = parent.childCount;
		for(int i = 0; i < count; i ++) {
			GameObject child = parent.GetChild(i).gameObject;
			if(child.name == name) return child;
			child = FindChildRecursively(child, name);
			if(child) return child;
		}
		return null;
	}

	/// <summary>
	/// A non-empty text replaces the label's text; an empty one keeps the text from the scene.
	/// </summary>
	public static Text Find_TextObject(GameObject root, string name, string text) {
		GameObject found = FindChildRecursively(root, name);
		if(!found) return null;
		Text component = (Text)found.GetComponent(typeof(Text));
		if(component && !string.IsNullOrEmpty(text)) component.text = text;
		return component;
	}

	/// <summary>
	/// The third argument mirrors Find_TextObject's; an image has no text, so it is not used.
	/// </summary>
	public static Image Find_ImageObject(GameObject root, string name, string text) {
		GameObject found = FindChildRecursively(root, name);
		return found ? (Image)found.GetComponent(typeof(Image)) : null;
	}

	/// <summary>
	/// Keyed by object name, root included; of two objects with one name the later one wins.
	/// </summary>
	public static Dictionary<string, Text> GetAll_TextObjects(GameObject root) {
		Dictionary<string, Text> output = new Dictionary<string, Text>();
		foreach(Component component in root.GetComponentsInChildren(typeof(Text), true)) output[component.gameObject.name] = (Text)component;
		return output;
	}
	public static Dictionary<string, Image> GetAll_ImageObjects(GameObject root) {
		Dictionary<string, Image> output = new Dictionary<string, Image>();
		foreach(Component component in root.GetComponentsInChildren(typeof(Image), true)) output[component.gameObject.name] = (Image)component;
		return output;
	}

	public static List<CircleCollider2D> Get_CircleCollider2Ds(GameObject root) {
		List<CircleCollider2D> output = new List<CircleCollider2D>();
		foreach(Component component in root.GetComponentsInChildren(typeof(CircleCollider2D), true)) output.Add((CircleCollider2D)component);
		return output;
	}
	public static List<AudioSource> Get_AudioSources(GameObject root) {
		List<AudioSource> output = new List<AudioSource>();
		foreach(Component component in root.GetComponentsInChildren(typeof(AudioSource), true)) output.Add((AudioSource)component);
		return output;
	}
}
