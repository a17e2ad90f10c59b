/*
 * Exercises the game's core pieces against an engine loop that the tests drive by hand. Each test
 * first calls EngineLoop.Reset, then steps the loop frame by frame or for a span of time and
 * checks the state it reaches. The UDP test uses real loopback sockets and a local peer, and signs
 * packets the same way the link must. The other tests build GameObjects, load assets from the Data
 * folder and read private state through reflection where the code has no public view. WaitFor
 * polls with a five-second cap, so a slow machine fails only on a real hang.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// An empty behaviour whose only use is to give a GameObject StartCoroutine, so Share's coroutines
/// can run on it.
/// </summary>
public class CoroutineHost : MonoBehaviour {}

/// <summary>
/// The first commit's small files (UdpConnection, Checkpoints, Resourcer, UIPanel, UISwitch, Pay,
/// Share) with the core helpers under them.
/// </summary>
public class CoreTests {
	/// <summary>
	/// Tests set Resources.Root to this folder, so asset and text loads read their files from it.
	/// </summary>
	static string Data => Path.Combine(AppContext.BaseDirectory, "Data");

	/// <summary>
	/// Gives the new object a parent, so lookups that walk an object's children can find it by
	/// name.
	/// </summary>
	static GameObject Child(GameObject parent, string name) {
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform);
		return child;
	}

	static RectTransform Rect(GameObject o) => (RectTransform)o.GetComponent(typeof(RectTransform));
	static float Alpha(GameObject o) => ((CanvasGroup)o.GetComponent(typeof(CanvasGroup))).alpha;

	/// <summary>
	/// Builds the packet form the link is expected to use: the first prefix bytes of SHA1(payload
	/// followed by key), then the payload. For example, payload {1,2,3} with prefix 4 gives 4 hash
	/// bytes and then 1,2,3, which is 7 bytes.
	/// </summary>
	static byte[] Signed(byte[] payload, byte[] key, int prefix) {
		byte[] hash = System.Security.Cryptography.SHA1.HashData(payload.Concat(key).ToArray());
		return hash.Take(prefix).Concat(payload).ToArray();
	}

	/// <summary>
	/// The link's message queue (private; it has no public view).
	/// </summary>
	static IList Queue(UdpConnection link) => (IList)typeof(UdpConnection).GetField("messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);

	/// <summary>
	/// Checks every 10 ms until done holds or 5 s pass, and does not fail on timeout, so the
	/// asserts that follow report it.
	/// </summary>
	static void WaitFor(Func<bool> done) {
		DateTime end = DateTime.UtcNow.AddSeconds(5);
		while(!done() && DateTime.UtcNow < end) System.Threading.Thread.Sleep(10);
	}

	[Fact]
	public void UdpConnection_SignsSendsAndReceives_DropsForgeries_FailsWhenFlooded() {
		EngineLoop.Reset();
		// Both directions share one key and a 4-byte signature, so Signed can predict the link's
		// sends and also forge receives it will accept.
		byte[] key = { 9, 8, 7, 6, 5 };
		using Socket peer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		peer.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		// Bounds each ReceiveFrom, so a send that never arrives fails the test instead of hanging
		// it.
		peer.ReceiveTimeout = 5000;
		List<string> events = new List<string>();
		// The callback flattens each event to "channel:name[:bytes]", so whole event sequences can
		// be compared as strings.
		UdpConnection link = new UdpConnection {
			ChannelName = "game", Callback = (channel, name, data) => events.Add(channel + ":" + name + (data == null ? "" : ":" + string.Join(",", data))),
			Target = new ConnectionSettings { _1 = "127.0.0.1", _2 = ((IPEndPoint)peer.LocalEndPoint).Port },
			SendKey = key, SendKeyLength = 4, ReceiveKey = key, ReceiveKeyLength = 4,
		};

		link.Open();
		Socket socket = link.UdpSocket;
		// A second Open on an open link must keep the same socket.
		link.Open();
		Assert.Same(socket, link.UdpSocket);
		// Two dispatches yield a single "ready", so ready is reported once per open.
		link.DispatchMessages();
		link.DispatchMessages();
		Assert.Equal(new[] { "game:ready" }, events);

		link.Send(new byte[] { 1, 2, 3 });
		byte[] buffer = new byte[64];
		EndPoint from = new IPEndPoint(IPAddress.Any, 0);
		// After this call, from holds the link's endpoint, and the later sends aim at it.
		int received = peer.ReceiveFrom(buffer, ref from);
		Assert.Equal(Signed(new byte[] { 1, 2, 3 }, key, 4), buffer.Take(received).ToArray());

		// Four zero bytes are not the signature of {6,6}, so this packet must be dropped, and the
		// signed {4,5} is the only delivery.
		peer.SendTo(new byte[] { 0, 0, 0, 0, 6, 6 }, from);
		peer.SendTo(Signed(new byte[] { 4, 5 }, key, 4), from);
		WaitFor(() => Queue(link).Count > 0);
		link.DispatchMessages();
		// A second dispatch after a pause would catch a late arrival, so it shows the forgery was
		// dropped and not merely delayed.
		System.Threading.Thread.Sleep(100);
		link.DispatchMessages();
		Assert.Equal(new[] { "game:ready", "game:receive:4,5" }, events);

		// A forgery from another host does not turn the link's sends toward it.
		using Socket stranger = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		stranger.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		// The stranger's packet must not redirect the link: the next send still reaches peer,
		// whose ReceiveFrom would otherwise time out.
		stranger.SendTo(new byte[] { 0, 0, 0, 0, 6, 6 }, from);
		System.Threading.Thread.Sleep(100);
		link.Send(new byte[] { 7 });
		received = peer.ReceiveFrom(buffer, ref from);
		Assert.Equal(Signed(new byte[] { 7 }, key, 4), buffer.Take(received).ToArray());

		// With more than 50 messages queued, the next dispatch reports "failed", closes the socket
		// and returns false.
		for(int i = 0; i < 51; i ++) peer.SendTo(Signed(new byte[] { (byte)i }, key, 4), from);
		WaitFor(() => Queue(link).Count > 50);
		Assert.False(link.DispatchMessages());
		Assert.Equal("game:failed", events.Last());
		Assert.Null(link.UdpSocket);
		// The flood is dropped with the link: reopened, it is ready again.
		link.Open();
		// Reopening starts from an empty queue, so dispatch succeeds and reports ready again.
		Assert.True(link.DispatchMessages());
		Assert.Equal("game:ready", events.Last());
		link.Close();
	}

	[Fact]
	public void Checkpoints_BuildsFromConnectionsFileAndNamedColliders() {
		EngineLoop.Reset();
		UnityEngine.Resources.Root = Data;
		GameObject holder = Child(new GameObject("Level1"), "Checkpoints");
		// Five children with colliders; the connections file is read from Data, and the asserts
		// below show which names count as checkpoints.
		foreach(string name in new[] { "cp#1", "cp#2", "cp#A3", "cp#9", "plain" }) Child(holder, name).AddComponent(typeof(CircleCollider2D));
		Checkpoints checkpoints = (Checkpoints)holder.AddComponent(typeof(Checkpoints));
		checkpoints.Build();

		// A name with one '#' is read by the code after it, so "any#1" lists checkpoint 1's
		// targets. A name with none ("plain") or with two ("a#b#1") gives nothing.
		Assert.Equal(new[] { "cp#2", "cp#A3" }, checkpoints.GetCheckpoints("any#1").Select(c => c.name));
		// A3's target 7 has no collider; 9 has no targets.
		Assert.Equal(new[] { "cp#1" }, checkpoints.GetCheckpoints(Encode.ToCode("A3")).Select(c => c.name));
		Assert.Empty(checkpoints.GetCheckpoints(9));
		Assert.Empty(checkpoints.GetCheckpoints("plain"));
		Assert.Empty(checkpoints.GetCheckpoints("a#b#1"));
	}

	[Fact]
	public void Resourcer_PoolsObjectsRotatesClipsLoadsAssetsAndUnloads() {
		EngineLoop.Reset();
		Resourcer.UnloadAll();
		UnityEngine.Resources.Root = Data;
		GameObject prefab = new GameObject("Box");
		Child(prefab, "muzzle");
		UnityEngine.Resources.Register("Units/Box", prefab);

		// Without pooling each call builds a new instance, and the copy keeps the prefab's
		// children.
		GameObject plain = Resourcer.GetGameObject("Units/Box", false);
		GameObject pooled = Resourcer.GetGameObject("Units/Box", true);
		Assert.NotNull(Stage.FindChild(pooled, "muzzle"));
		Assert.NotSame(plain, pooled);
		Assert.Null(Resourcer.GetGameObject("Units/Missing", false));
		// Caching parks the object under a "cache" parent, and taking it from the pool detaches it
		// again.
		Resourcer.CacheGameObject(pooled);
		Assert.Equal("cache", pooled.transform.parent.name);
		Assert.Same(pooled, Resourcer.GetGameObject("Units/Box", true));
		Assert.Null(pooled.transform.parent);
		// An object fetched without pooling is destroyed when cached, which takes effect on the
		// next step; the overloaded ! then reports it gone.
		Resourcer.CacheGameObject(plain);
		EngineLoop.Step();
		Assert.True(!plain);

		// Each registration is what the next load would return: a full pool loads no more.
		List<AudioClip> clips = new List<AudioClip>(), played = new List<AudioClip>();
		// Clips are registered before the first three loads only. With a pool of 2, loads one and
		// two take clips 0 and 1, then the full pool rotates, so clips[2] is never loaded.
		for(int i = 0; i < 5; i ++) {
			if(i < 3) {
				clips.Add(new AudioClip());
				UnityEngine.Resources.Register("Audio/shot", clips[i]);
			}
			played.Add(Resourcer.GetAudioClip("Audio/shot", 2));
		}
		Assert.Equal(new[] { clips[0], clips[1], clips[0], clips[1], clips[0] }, played);
		Assert.Contains("A3,1,7", Resourcer.GetTextAsset("Levels/Connections/Level1").text);
		// false returns the same shared material on every call, while true returns a separate one.
		Material shared = Resourcer.GetMaterial("Materials/Glow", false);
		Assert.Same(shared, Resourcer.GetMaterial("Materials/Glow", false));
		Assert.NotSame(shared, Resourcer.GetMaterial("Materials/Glow", true));

		Sprite[] sheet = { UnityEngine.Resources.Load<Sprite>("s0"), UnityEngine.Resources.Load<Sprite>("s1") };
		GameObject packed = new GameObject("PackedSprites");
		((SpritePackage)packed.AddComponent(typeof(SpritePackage))).content = new List<SpritePackageData> { new SpritePackageData { resource = "UI/Colors.png", sprites = sheet } };
		Assert.Same(sheet[1], Resourcer.GetSprite("#UI/Colors.png", 1));
		Assert.Null(Resourcer.GetSprite("#UI/Colors.png", 2));
		Assert.Null(Resourcer.GetSprite("#UI/Other.png", 0));
		// Names without '#' load directly, and a "pkg|" name that is not found gives null.
		Assert.NotNull(Resourcer.GetSprite("UI/Sprites/Controls_AmmoLine64", 0));
		Assert.Null(Resourcer.GetSprite("pkg|Line", 0));

		Resourcer.CacheGameObject(pooled);
		SpriteAnimationAsset.Asset = new SpriteAnimationAsset();
		// UnloadAll destroys pooled objects and clears the animation asset and the packed-sprite
		// lookup.
		Resourcer.UnloadAll();
		EngineLoop.Step();
		Assert.True(!pooled);
		Assert.Null(SpriteAnimationAsset.Asset);
		Assert.Null(Resourcer.GetSprite("#UI/Colors.png", 1));
	}

	[Fact]
	public void UIPanel_EasesOpensClosesAndHides_UISwitch_HidesOffScreen() {
		EngineLoop.Reset();
		Screen.width = 1280;
		Screen.height = 720;
		Environment.Frame();
		UIPanelComponent.AnimationEnabled = true;
		GameObject home = new GameObject("Home");
		home.AddComponent(typeof(UIPanel));
		UIPanel panel = UIPanelComponent.Get("Home");
		EngineLoop.Step();
		// A closed panel is parked far off screen at offset 9000 and made fully transparent.
		Assert.Equal(new Vector2(9000, 9000), Rect(home).offsetMax);
		Assert.Equal(0, Alpha(home));

		panel.Open();
		List<float> heights = new List<float>();
		// Records the top offset on each frame while opening: it starts just under the 720 height
		// and falls toward 0 by shrinking steps.
		for(int i = 0; i < 30; i ++) {
			EngineLoop.Step();
			heights.Add(Rect(home).offsetMax.y);
		}
		Assert.InRange(heights[0], 600, 719);
		Assert.True(heights[5] < heights[4] && heights[4] < heights[0]);
		Assert.Equal(Vector2.zero, Rect(home).offsetMin);
		Assert.Equal(1, Alpha(home));
		panel.Close();
		EngineLoop.Step();
		// One step into closing the offset is small; after 30 frames the panel is parked off
		// screen again.
		Assert.InRange(Rect(home).offsetMax.y, 1, 100);
		EngineLoop.Run(30);
		Assert.Equal(new Vector2(9000, 9000), Rect(home).offsetMin);

		// SetOpen and SetClosed wait the given delay: 15 frames leave the panel unchanged, and the
		// change shows once 0.5 s more have run.
		panel.SetOpen(0.5f);
		EngineLoop.Run(15);
		Assert.Equal(new Vector2(9000, 9000), Rect(home).offsetMax);
		EngineLoop.RunSeconds(0.5f);
		Assert.Equal(Vector2.zero, Rect(home).offsetMax);
		panel.SetClosed(0.5f);
		EngineLoop.Run(15);
		Assert.Equal(Vector2.zero, Rect(home).offsetMax);
		EngineLoop.RunSeconds(0.5f);
		Assert.Equal(new Vector2(9000, 9000), Rect(home).offsetMax);
		// A delay of 0 takes effect at once, with no step needed.
		panel.SetOpen(0);
		Assert.Equal(Vector2.zero, Rect(home).offsetMax);
		panel.SetClosed(0);
		Assert.Equal(new Vector2(9000, 9000), Rect(home).offsetMax);
		// With animation off, Open jumps straight to the open place.
		UIPanelComponent.AnimationEnabled = false;
		panel.Open();
		UIPanelComponent.AnimationEnabled = true;
		Assert.Equal(Vector2.zero, Rect(home).offsetMax);

		GameObject fade = new GameObject("Fade");
		GameObject content = new GameObject("Content");
		content.AddComponent(typeof(Image));
		UIPanel transition = (UIPanel)fade.AddComponent(typeof(UIPanel));
		transition.direction = UIPanelDirections.InPlaceTransition;
		// The in-place transition keeps its masked content hidden until it opens.
		transition.MaskForContainer = content;
		EngineLoop.Step();
		Assert.Equal(new Vector2(9000, 9000), Rect(content).offsetMax);
		Assert.Equal(0, Alpha(content));
		GameObject overlay = Stage.FindChild(fade, "transition_overlay");
		transition.Open();
		List<float> overlayAlpha = new List<float>();
		List<float> panelAlpha = new List<float>();
		for(int i = 0; i < 30; i ++) {
			EngineLoop.Step();
			overlayAlpha.Add(Alpha(overlay));
			panelAlpha.Add(Alpha(fade));
		}
		// The overlay peaks near fully opaque within frames 10 to 12. The panel's alpha flips from
		// 0 to 1 around that peak, so the swap happens under the overlay.
		int peak = overlayAlpha.IndexOf(overlayAlpha.Max());
		Assert.InRange(overlayAlpha[peak], 0.95f, 1);
		Assert.InRange(peak, 10, 12);
		Assert.Equal(0, panelAlpha[peak - 2]);
		Assert.Equal(1, panelAlpha[peak + 2]);
		Assert.Equal(0, overlayAlpha.Last());
		Assert.Equal(Vector2.zero, Rect(content).offsetMax);
		Assert.Equal(1, Alpha(content));

		GameObject element = new GameObject("Element");
		UISwitch toggle = (UISwitch)element.AddComponent(typeof(UISwitch));
		EngineLoop.Step();
		toggle.SetHidden(true);
		// UISwitch hides an element by moving it 20000 off and brings it back to zero.
		Assert.Equal(new Vector2(20000, 20000), Rect(element).offsetMin);
		toggle.SetHidden(false);
		Assert.Equal(Vector2.zero, Rect(element).offsetMin);

		// A panel that opens from the right closes toward the right.
		GameObject side = new GameObject("Side");
		UIPanel right = (UIPanel)side.AddComponent(typeof(UIPanel));
		right.direction = UIPanelDirections.Right;
		EngineLoop.Step();
		// Opened at once and then closed, the panel sits slightly to the right after one step,
		// with an x offset of 1 to 200.
		right.SetOpen(0);
		right.Close();
		EngineLoop.Step();
		Assert.InRange(Rect(side).offsetMax.x, 1, 200);
	}

	[Fact]
	public void Pay_ReachesStore_CompletesOnlyValidPurchases() {
		EngineLoop.Reset();
		List<string> calls = new List<string>();
		bool accept = true;
		// Before Initialize, BuyProduct stays false even after the store reports it is ready.
		Pay.StoreInitialized(null, null);
		Assert.False(Pay.BuyProduct("coins"));

		// The callback logs each check as product|transaction|receipt and answers with accept.
		Pay.Initialize(new Dictionary<string, ProductType> { { "coins", ProductType.Consumable } }, (product, transaction, receipt) => { calls.Add(product + "|" + transaction + "|" + receipt); return accept; });
		Assert.False(Pay.BuyProduct("gems"));
		// Only listed products can be bought; on the next step the callback sees this buy with
		// empty transaction and receipt.
		Assert.True(Pay.BuyProduct("coins"));
		EngineLoop.Step();
		Assert.Equal(new[] { "coins||" }, calls);

		calls.Clear();
		// T1 gets one check and is Complete. An empty transaction or an unknown product is checked
		// with empty fields and stays Pending. T4, refused, logs its own check and then an empty
		// one.
		Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.DeliverPaidPurchase("coins", "T1", "R1"));
		Assert.Equal(PurchaseProcessingResult.Pending, UnityPurchasing.DeliverPaidPurchase("coins", "", "R2"));
		Assert.Equal(PurchaseProcessingResult.Pending, UnityPurchasing.DeliverPaidPurchase("gems", "T3", "R3"));
		accept = false;
		Assert.Equal(PurchaseProcessingResult.Pending, UnityPurchasing.DeliverPaidPurchase("coins", "T4", "R4"));
		Assert.Equal(new[] { "coins|T1|R1", "coins||", "gems||", "coins|T4|R4", "coins||" }, calls);
	}

	[Fact]
	public void Share_ClearsScreenshot_RunsOneShareAtATime() {
		EngineLoop.Reset();
		string file = Path.Combine(Application.persistentDataPath, "screenshot.png");
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(file, "png");
		// clear deletes the stored screenshot.png.
		Share.clear();
		Assert.False(File.Exists(file));

		CoroutineHost host = (CoroutineHost)new GameObject("Host").AddComponent(typeof(CoroutineHost));
		host.StartCoroutine(Share.native("text", "title", 0));
		// While one share is running, a new native call ends at once: its first MoveNext is false.
		Assert.False(Share.native("text", "title", 0).MoveNext());
		EngineLoop.Step();
		// A capture that never grows past 100 bytes (a screen of no pixels) is given up after about 5 s.
		(int width, int height) = (Screen.width, Screen.height);
		(Screen.width, Screen.height) = (0, 0);
		host.StartCoroutine(Share.native("text", "title", 1));
		EngineLoop.RunSeconds(6);
		(Screen.width, Screen.height) = (width, height);
		// The timed-out share has let go, so a new one starts (its first MoveNext is true) and
		// runs to its end.
		IEnumerator next = Share.native("text", "title", 0);
		Assert.True(next.MoveNext());
		while(next.MoveNext()) {}
	}
}
