/*
 * Tests a sprite zone and a sprite animator against a stand-alone engine loop and resource
 * registry. Each zone test resets the loop, unloads resources and registers a "Character" prefab
 * with a SpriteRenderer, so prefab lookups by path succeed or fail predictably. A setup callback
 * records every element the zone hands it, and the tests check that list. The animator test
 * advances time with EngineLoop.RunSeconds and reads back the state and the frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ZoneTests {
	static SpriteZone NewZone(List<ZoneElement> seen) {
		EngineLoop.Reset();
		Resourcer.UnloadAll();
		GameObject unit = new GameObject("Character");
		unit.AddComponent(typeof(SpriteRenderer));
		Resources.Register("Character", unit);
		SpriteZone zone = (SpriteZone)new GameObject("SpriteZone").AddComponent(typeof(SpriteZone));
		// The callback appends to the caller's list, so seen[0] is the first element created after
		// this point.
		zone.SetSetupCallback(e => seen.Add(e));
		return zone;
	}

	[Fact]
	public void ElementsAreReplacedByNameAndRemovedByNameOrReference() {
		List<ZoneElement> seen = new List<ZoneElement>();
		SpriteZone zone = NewZone(seen);

		ZoneElement first = zone.AddElement("ASO5", "Character", "RASO");
		Assert.Same(first, seen[0]);
		Assert.Equal("RASO", first.Kind);
		Assert.Same(zone.ContentRoot, first.Root.parent);
		Assert.Equal("ASO5", first.Root.gameObject.name);
		Assert.True(first.Renderer);

		// The same name replaces: the old element is no longer held, one object stays.
		ZoneElement second = zone.AddElement("ASO5", "Character", "RASO");
		Assert.False(zone.HasElement(first));
		Assert.True(zone.HasElement(second));
		Assert.Equal(1, zone.ContentRoot.childCount);

		// Removing the old element again leaves the new one alone.
		zone.RemoveElement(first);
		Assert.True(zone.HasElement(second));

		zone.RemoveElement("ASO5");
		Assert.False(zone.HasElement(second));
		Assert.Equal(0, zone.ContentRoot.childCount);

		ZoneElement body = zone.AddElement("KILL1", "Character", "KILL");
		zone.RemoveElement(body);
		Assert.False(zone.HasElement(body));

		// A path with no registered prefab gives null, and no element is created.
		Assert.Null(zone.AddElement("GPO1", "Library/Missing", "GPO"));

		ZoneElement a = zone.AddElement("A", "Character", "TWG");
		ZoneElement b = zone.AddElement("B", "Character", "TWG");
		zone.ClearElements();
		Assert.False(zone.HasElement(a));
		Assert.False(zone.HasElement(b));
		Assert.Equal(0, zone.ContentRoot.childCount);
	}

	[Fact]
	public void LevelChildrenReachTheSetupCallbackWithTheirNamesAsKinds() {
		List<ZoneElement> seen = new List<ZoneElement>();
		SpriteZone zone = NewZone(seen);
		GameObject levelPrefab = new GameObject("Level");
		new GameObject("0_Floor").transform.SetParent(levelPrefab.transform);
		GameObject wall = new GameObject("12_Wall");
		wall.AddComponent(typeof(SpriteRenderer));
		wall.transform.SetParent(levelPrefab.transform);
		Resources.Register("Levels/Level_1", levelPrefab);

		GameObject level = zone.LoadLevel("Levels/Level_1");
		Assert.Same(zone.ContentRoot, level.transform.parent);
		// The callback sees the level's children in hierarchy order. Each one's Kind is the
		// child's full name, numeric prefix included.
		Assert.Equal(new[] { "0_Floor", "12_Wall" }, seen.ConvertAll(e => e.Kind));
		Assert.Same(level.transform, seen[1].Root.parent);
		// "0_Floor" has no SpriteRenderer, so its element's Renderer is null rather than a missing
		// lookup.
		Assert.Null(seen[0].Renderer);
		Assert.True(seen[1].Renderer);
		Assert.Same(zone, seen[1].Zone);

		Assert.Null(zone.LoadLevel("Levels/Level_404"));
	}

	[Fact]
	public void AnimatorEndsOneShotClipsLoopsAndHolds() {
		EngineLoop.Reset();
		GameObject unit = new GameObject("Character");
		unit.AddComponent(typeof(SpriteRenderer));
		SpriteAnimator animator = (SpriteAnimator)unit.AddComponent(typeof(SpriteAnimator));
		// In the calls below, the third argument picks the mode: 1 plays once, 0 loops and -1
		// holds.
		animator.FrameRate = 10;

		// Once: 8 frames at 10 per second end after 0.8 s.
		animator.PlayAnimation("Death_3", 0, 1);
		// At 0.5 s only 5 of the 8 frames have played. Another 0.5 s passes 0.8 s, and the state
		// becomes empty.
		EngineLoop.RunSeconds(0.5f);
		Assert.Equal("Death_3", animator.GetCurrentState());
		EngineLoop.RunSeconds(0.5f);
		Assert.Equal("", animator.GetCurrentState());

		// Loop: still running after twice its length, and the frame wraps.
		animator.PlayAnimation("Walk_2", 3, 0);
		// 1.65 s at 10 frames per second advances about 16 frames past start frame 3. The frame
		// still reads below 8, which shows it wrapped.
		EngineLoop.RunSeconds(1.65f);
		Assert.Equal("Walk_2", animator.GetCurrentState());
		Assert.True(animator.GetCurrentFrame() < 8);

		// Hold: the frame stays where GoTo put it.
		animator.PlayAnimation("Idle", 0, -1);
		animator.GoTo(17);
		// One second would advance ten frames under play, but hold keeps frame 17.
		EngineLoop.RunSeconds(1f);
		Assert.Equal("Idle", animator.GetCurrentState());
		Assert.Equal(17u, animator.GetCurrentFrame());
	}
}
