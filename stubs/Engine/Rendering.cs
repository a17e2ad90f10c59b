// Stand-in for the Unity engine's drawing and sound: renderers, camera, canvas group, audio source and screen
// capture. Nothing is drawn or heard; values are only kept. A capture writes a blank PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public class Renderer : Component {
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public Material material { get; set; }
	}

	public sealed class SpriteRenderer : Renderer {
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
	}

	public sealed class Camera : Behaviour {
		/// <summary>The first enabled camera of an active object; one is made when there is none.</summary>
		public static Camera main {
			get {
				foreach (GameObject g in GameObject.All)
					if (g.GetComponent(typeof(Camera)) is Camera c && c.enabled && g.activeInHierarchy) return c;
				return new GameObject("Main Camera").AddComponent<Camera>();
			}
		}
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
		public int cullingMask { get; set; } = -1;
	}

	public sealed class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1;
		public bool ignoreParentGroups { get; set; }
	}

	public class AudioBehaviour : Behaviour { }

	public sealed class AudioSource : AudioBehaviour {
		bool playing;
		double started;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public int priority { get; set; } = 128;
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		/// <summary>A looping clip plays until Stop; another one until its length has passed.</summary>
		public bool isPlaying => playing && clip && (loop || Time.now <= started + clip.length);
		public void Play() { playing = true; started = Time.now; }
		public void Stop() => playing = false;
	}

	public static class ScreenCapture {
		/// <summary>Writes a blank (black) PNG of the screen size times superSize; a relative name goes under persistentDataPath.</summary>
		public static void CaptureScreenshot(string filename, int superSize = 1) {
			int s = Math.Max(superSize, 1), w = Screen.width * s, h = Screen.height * s;
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true)) {
				var row = new byte[w + 1];
				for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var header = new byte[13];
			Put(header, 0, (uint)w);
			Put(header, 4, (uint)h);
			header[8] = 8;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), png.ToArray());
		}

		static void Put(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data) {
			var b = new byte[data.Length + 12];
			Put(b, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			data.CopyTo(b, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < b.Length - 4; i++) {
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			Put(b, b.Length - 4, ~crc);
			s.Write(b, 0, b.Length);
		}
	}
}
