/*
 * Links checkpoint colliders to each other. Build loads a connection table from the resource
 * Levels/Connections/ plus the parent's name. It then indexes the colliders from
 * Stage.Get_CircleCollider2Ds by the Encode.ToCode code of the text after '#' in their names.
 * GetCheckpoints returns the indexed colliders listed for an id, skips unindexed ones, and returns
 * an empty list before Build.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Checkpoints : MonoBehaviour {
	Dictionary<int, CircleCollider2D> Colliders = null;
	Dictionary<int, List<int>> Connections = null;

	public virtual void Build() {
		Connections = GetConnectionsFromFile();

		Colliders = new Dictionary<int, CircleCollider2D>();
		List<CircleCollider2D> collider_list = Stage.Get_CircleCollider2Ds(gameObject);
		int count = collider_list.Count;
		for(int i = 0; i < count; i ++) {
			CircleCollider2D collider = collider_list[i];
			string[] parts = collider.name.Split('#');
			// Names without exactly one '#' are skipped; a later collider with the same code
			// replaces an earlier one.
			if(parts.Length == 2) Colliders[Encode.ToCode(parts[1])] = collider;
		}
	}
	public virtual List<CircleCollider2D> GetCheckpoints(string id) {
		string[] parts = id.Split('#');
		if(parts.Length != 2) return new List<CircleCollider2D>();
		return GetCheckpoints(Encode.ToCode(parts[1]));
	}
	public virtual List<CircleCollider2D> GetCheckpoints(int id) {
		List<CircleCollider2D> connections = new List<CircleCollider2D>();
		if((Connections != null) && Connections.ContainsKey(id)) {
			List<int> list = Connections[id];
			int count = list.Count;
			for(int i = 0; i < count; i ++) {
				int connection = list[i];
				if(Colliders.ContainsKey(connection)) connections.Add(Colliders[connection]);
			}
		}
		return connections;
	}

	Dictionary<int, List<int>> GetConnectionsFromFile() {
		Dictionary<int, List<int>> output = new Dictionary<int, List<int>>();
		TextAsset text_asset = Resourcer.GetTextAsset("Levels/Connections/" + transform.parent.name);
		if(text_asset) {
			// Records split on ';' and fields on ','; the first field is the source, so
			// "a,b;c,d,e" maps code(a) to [code(b)] and code(c) to [code(d), code(e)], and
			// single-field records are skipped.
			string[] lines = text_asset.text.Split(';');
			int linec = lines.Length;
			for(int line = 0; line < linec; line ++) {
				string[] parts = lines[line].Split(',');
				int partc = parts.Length;
				if(partc > 1) {
					var connections = new List<int>();
					for(int part = 1; part < partc; part ++) connections.Add(Encode.ToCode(parts[part]));
					output[Encode.ToCode(parts[0])] = connections;
				}
			}
		}
		return output;
	}
}
