/*
 * Loads Unity assets by name, either from Resources or from AssetBundles held in Assets. A name of
 * the form "pkg|item" becomes the path Assets/Packages/pkg/item plus a per-type extension, loaded
 * from bundle pkg, and returns null when that bundle is absent. GameObjects also get a pool:
 * GetGameObject records each handed-out instance id against a numeric index of its name, and
 * CacheGameObject uses that record to park the instance for reuse. UnloadAll clears every library
 * and pool and unloads all bundles together with their loaded objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using UnityEngine.Networking;

public static class Resourcer {
	[NonSerialized]
	public static UnityWebRequest Loader;
	
	[NonSerialized]
	public static Dictionary<string, UnityEngine.AssetBundle> Assets = new Dictionary<string, UnityEngine.AssetBundle>();
	
	[NonSerialized]
	public static string BaseURL = string.Empty;
	
	[NonSerialized]
	public static string PackageReservedExtension_GameObject = "prefab";
	[NonSerialized]
	public static string PackageReservedExtension_Sprite = "png";
	[NonSerialized]
	public static string PackageReservedExtension_Audio = "wav";
	[NonSerialized]
	public static string PackageReservedExtension_Text = "txt";
	[NonSerialized]
	public static string PackageReservedExtension_Material = "mat";
	
	[NonSerialized]
	private static int ResourceIndexCounter = 0;
	[NonSerialized]
	private static Dictionary<string, int> ResourceNameIndex = new Dictionary<string, int>();
	[NonSerialized]
	private static Dictionary<int, string> ResourceIndexName = new Dictionary<int, string>();
	
	[NonSerialized]
	private static Dictionary<string, UnityEngine.GameObject> GameObjectLibrary = new Dictionary<string, UnityEngine.GameObject>();
	
	[NonSerialized]
	private static Dictionary<int, int> CacheTable = new Dictionary<int, int>();
	[NonSerialized]
	private static Dictionary<string, List<UnityEngine.GameObject>> CacheData = new Dictionary<string, List<UnityEngine.GameObject>>();
	[NonSerialized]
	private static UnityEngine.GameObject CacheContainer = null;
	[NonSerialized]
	private static UnityEngine.Transform CacheContainerTransform = null;
	
	[NonSerialized]
	private static Dictionary<string, UnityEngine.Sprite[]> SpriteLibrary = new Dictionary<string, UnityEngine.Sprite[]>();
	[NonSerialized]
	private static bool SpritePackageLoaded = false;
	
	[NonSerialized]
	private static Dictionary<string, List<UnityEngine.AudioClip>> AudioLibrary = new Dictionary<string, List<UnityEngine.AudioClip>>();
		
	/// <summary>
	/// The name index and counter restart at zero and CacheTable is emptied. As a result, instances
	/// handed out before this call are destroyed by CacheGameObject rather than pooled.
	/// </summary>
	public static void UnloadAll()  {
		SpriteAnimationAsset.Asset = null;
		ResetGameObjectLibrary();
		ResetSpriteLibrary();
		ResetAudioLibrary();
		
		foreach(KeyValuePair<string, UnityEngine.AssetBundle> entry in Assets) {
			entry.Value.Unload(true);
		}
		
		Assets = new Dictionary<string, UnityEngine.AssetBundle>();
		ResourceIndexCounter = 0;
		ResourceNameIndex = new Dictionary<string, int>();
		ResourceIndexName = new Dictionary<int, string>();
	}
	
	public static bool AssetExists(string asset_name) => (Assets.ContainsKey(asset_name) && Assets[asset_name] != null);
	
	private static void ResetGameObjectLibrary()  {
		// Destroying the container also destroys every parked instance, because each one is its
		// child.
		if (CacheContainer) UnityEngine.Object.Destroy(CacheContainer);
			
		GameObjectLibrary = new Dictionary<string, UnityEngine.GameObject>();
		CacheTable = new Dictionary<int, int>();
		CacheData = new Dictionary<string, List<UnityEngine.GameObject>>();
		CacheContainer = null;
		CacheContainerTransform = null;
	}
	
	public static UnityEngine.GameObject GetGameObject(string resource_name, bool use_cache)  {
		// key keeps the caller's form, such as "pkg|item", so library and pool entries are never
		// keyed by the expanded path.
		string key = resource_name;
		string package = string.Empty;
		// "|"[0] is the char '|'. A name with no bar, or with more than one bar, is passed
		// unchanged to Resources.
		string[] parts = resource_name.Split("|"[0]);
		
		if (parts.Length == 2) {
			package = parts[0];
			if (!AssetExists(package)) return null;
			resource_name = "Assets/Packages/" + package + "/" + parts[1] + "." + PackageReservedExtension_GameObject;
		}
		
		UnityEngine.GameObject instance = null;
		
		// Reuse pops the oldest parked instance. It is detached from the inactive container and
		// moved to the origin; no other state is reset here.
		if (use_cache && CacheData.ContainsKey(key)) {
			List<UnityEngine.GameObject> cached = CacheData[key];
			
			if (cached.Count > 0) {
				instance = cached[0];
				cached.RemoveAt(0);

				UnityEngine.Transform instanceTransform = instance.transform;
				instanceTransform.SetParent(null);
				instanceTransform.position = UnityEngine.Vector3.zero;
			}
		}
		
		if (!instance) {
			// The prefab is loaded once per key and kept. A failed load returns null and is tried
			// again on the next call.
			if (!GameObjectLibrary.ContainsKey(key)) {
				UnityEngine.GameObject prefab = null;

				if (package == string.Empty) prefab = (UnityEngine.GameObject) UnityEngine.Resources.Load(resource_name, typeof(UnityEngine.GameObject));
				else prefab = (UnityEngine.GameObject) Assets[package].LoadAsset(resource_name, typeof(UnityEngine.GameObject));
				
				if (!prefab) return null;
				GameObjectLibrary[key] = prefab;
			}
			
			instance = UnityEngine.Object.Instantiate(GameObjectLibrary[key]);
		}
		
		// Fresh and reused instances are both registered, because CacheGameObject removes the
		// entry when it parks one. Example: the first "ui|button" gets index 0 and its instance id
		// maps to 0; CacheGameObject later resolves 0 back to the pool "ui|button".
		if (use_cache && instance) {
			if (!ResourceNameIndex.ContainsKey(key)) {
				ResourceNameIndex[key] = ResourceIndexCounter;
				ResourceIndexName[ResourceIndexCounter] = key;
				ResourceIndexCounter++;
			}
			
			int instanceId = instance.GetInstanceID();
			// An id that is still registered only logs a message and is overwritten.
			if (CacheTable.ContainsKey(instanceId)) UnityEngine.Debug.Log("Duplicate UID " + key);
			CacheTable[instanceId] = ResourceNameIndex[key];
		}
		
		return instance;
	}
	
	/// <summary>
	/// An object that was never registered through GetGameObject with use_cache is destroyed
	/// instead of pooled.
	/// </summary>
	public static void CacheGameObject(UnityEngine.GameObject gameobject)  {
		if (!gameobject) return;
		
		int instanceId = gameobject.GetInstanceID();
		if (!CacheTable.ContainsKey(instanceId)) {
			UnityEngine.Debug.Log("UID not found " + gameobject.name);
			UnityEngine.Object.Destroy(gameobject);
			return;
		}

		int index = CacheTable[instanceId];
		CacheTable.Remove(instanceId);
		
		if (!ResourceIndexName.ContainsKey(index)) {
			UnityEngine.Debug.Log("Index not found " + gameobject.name);
			UnityEngine.Object.Destroy(gameobject);
			return;
		}
		
		string key = ResourceIndexName[index];
		
		// The container is created on first use and set inactive, so the instances parked under it
		// are inactive in the hierarchy.
		if (!CacheContainer) {
			CacheContainer = new UnityEngine.GameObject();
			CacheContainer.name = "cache";
			CacheContainerTransform = CacheContainer.transform;
			CacheContainerTransform.position = new UnityEngine.Vector3(-9999, -9999, -9999);
			CacheContainer.SetActive(false);
		}
		
		if (!CacheData.ContainsKey(key)) CacheData[key] = new List<UnityEngine.GameObject>();
		CacheData[key].Add(gameobject);
		gameobject.transform.SetParent(CacheContainerTransform);
	}
	
	private static void ResetSpriteLibrary()  {
		SpriteLibrary = new Dictionary<string, UnityEngine.Sprite[]>();
		SpritePackageLoaded = false;
	}
	
	/// <summary>
	/// Copies every sheet from the SpritePackage on the "PackedSprites" scene object into
	/// SpriteLibrary under "#" plus its resource name, then destroys that object. Outside play
	/// mode, or when the object, component or content is missing, the flag stays false and a later
	/// call tries again.
	/// </summary>
	private static void LoadSpritePackage()  {
		if (!UnityEngine.Application.isPlaying) return;
		if (SpritePackageLoaded) return;
		
		UnityEngine.GameObject holder = UnityEngine.GameObject.Find("PackedSprites");
		if (!holder) return;
			
		SpritePackage package = (SpritePackage) holder.GetComponent(typeof(SpritePackage));
		if (!package) return;
		if (package.content == null) return;
		
		SpritePackageLoaded = true;
		List<SpritePackageData> content = package.content;
		
		int count = content.Count;
		for (int index = 0; index < count; index++) {
			SpritePackageData data = content[index];
			SpriteLibrary["#" + data.resource] = data.sprites;
		}
		
		UnityEngine.Object.Destroy(holder);
	}
	
	/// <summary>
	/// Returns null when the sheet is missing or index is past its end.
	/// </summary>
	public static UnityEngine.Sprite GetSprite(string resource_name, uint index)  {
		UnityEngine.Sprite[] sprites = GetAllSprites(resource_name);
		if (sprites == null || index >= sprites.Length) return null;
		return sprites[index];
	}
	
	/// <summary>
	/// All sprites of a sheet, or null. A "#" name comes from the packed library, read on first
	/// use; "pkg|item" is the sheet's sprites in bundle pkg; any other name is loaded from Resources.
	/// </summary>
	public static UnityEngine.Sprite[] GetAllSprites(string resource_name)  {
		if (resource_name.StartsWith("#")) {
			if (!SpritePackageLoaded) LoadSpritePackage();
			return SpriteLibrary.ContainsKey(resource_name) ? SpriteLibrary[resource_name] : null;
		}
		
		string package = string.Empty;
		string[] parts = resource_name.Split("|"[0]);
		
		if (parts.Length == 2) {
			package = parts[0];
			if (!AssetExists(package)) return null;
			resource_name = "Assets/Packages/" + package + "/" + parts[1] + "." + PackageReservedExtension_Sprite;
		}
		
		if (package == string.Empty) return UnityEngine.Resources.LoadAll<UnityEngine.Sprite>(resource_name);
		return Assets[package].LoadAssetWithSubAssets<UnityEngine.Sprite>(resource_name);
	}
	
	private static void ResetAudioLibrary()  {
		AudioLibrary = new Dictionary<string, List<UnityEngine.AudioClip>>();
	}
	
	/// <summary>
	/// Loads a key up to max_clip_instances times and hands the results out round-robin; a limit of
	/// zero is raised to one. Example with a limit of 2: call one loads A and returns A; call two
	/// loads B into the front, rotates and returns B; call three loads nothing and returns A.
	/// </summary>
	public static UnityEngine.AudioClip GetAudioClip(string resource_name, uint max_clip_instances)  {
		if (max_clip_instances < 1) max_clip_instances = 1;
		
		string key = resource_name;
		string package = string.Empty;
		string[] parts = resource_name.Split("|"[0]);
		
		if (parts.Length == 2) {
			package = parts[0];
			if (!AssetExists(package)) return null;
			resource_name = "Assets/Packages/" + package + "/" + parts[1] + "." + PackageReservedExtension_Audio;
		}
		
		if (!AudioLibrary.ContainsKey(key)) AudioLibrary[key] = new List<UnityEngine.AudioClip>();
		
		if (AudioLibrary[key].Count < max_clip_instances) {
			UnityEngine.AudioClip loaded = null;
			if (package == string.Empty) loaded = (UnityEngine.AudioClip) UnityEngine.Resources.Load(resource_name, typeof(UnityEngine.AudioClip));
			else loaded = (UnityEngine.AudioClip) Assets[package].LoadAsset(resource_name, typeof(UnityEngine.AudioClip));
			// A failed load returns null but leaves the key's list, possibly empty, in place.
			if (!loaded) return null;
			AudioLibrary[key].Insert(0, loaded);
		}
		
		UnityEngine.AudioClip clip = AudioLibrary[key][0];
		AudioLibrary[key].RemoveAt(0);
		AudioLibrary[key].Add(clip);
		
		return clip;
	}
	
	/// <summary>
	/// Nothing is cached here; every call loads the asset again.
	/// </summary>
	public static UnityEngine.TextAsset GetTextAsset(string resource_name)  {
		string package = string.Empty;
		string[] parts = resource_name.Split("|"[0]);
		
		if (parts.Length == 2) {
			package = parts[0];
			if (!AssetExists(package)) return null;
			resource_name = "Assets/Packages/" + package + "/" + parts[1] + "." + PackageReservedExtension_Text;
		}
		
		if (package == string.Empty) return (UnityEngine.TextAsset) UnityEngine.Resources.Load(resource_name, typeof(UnityEngine.TextAsset));
		return (UnityEngine.TextAsset) Assets[package].LoadAsset(resource_name, typeof(UnityEngine.TextAsset));
	}
	
	/// <summary>
	/// With unique_clone, a material that was found is instantiated, so changes to it leave the
	/// loaded asset untouched.
	/// </summary>
	public static UnityEngine.Material GetMaterial(string resource_name, bool unique_clone)  {
		string package = string.Empty;
		string[] parts = resource_name.Split("|"[0]);
		
		if (parts.Length == 2) {
			package = parts[0];
			if (!AssetExists(package)) return null;
			resource_name = "Assets/Packages/" + package + "/" + parts[1] + "." + PackageReservedExtension_Material;
		}
		
		UnityEngine.Material material = null;
		
		if (package == string.Empty) material = (UnityEngine.Material) UnityEngine.Resources.Load(resource_name, typeof(UnityEngine.Material));
		else material = (UnityEngine.Material) Assets[package].LoadAsset(resource_name, typeof(UnityEngine.Material));
		
		return material && unique_clone == true ? UnityEngine.Object.Instantiate(material) : material;
	}
}
