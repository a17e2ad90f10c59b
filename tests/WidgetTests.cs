/*
 * Drives three UI widgets directly with synthetic pointer events, with no scene loop. UIList
 * managers build items from a registered prefab and reuse them from a pool. The Joystick turns
 * drag offsets into a deflection and a compass angle. UIButton reports presses through GetState,
 * which changes value as it is read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class WidgetTests {
	/// <summary>
	/// The press is always at (500, 300), so x and y are the drag vector from the press point.
	/// </summary>
	static PointerEventData Pointer(float x, float y) {
		PointerEventData data = new PointerEventData();
		data.pressPosition = new Vector2(500, 300);
		data.position = new Vector2(500 + x, 300 + y);
		return data;
	}

	[Fact]
	public void ListItemsComeFromThePoolAndStackTopToBottom() {
		EngineLoop.Reset();
		GameObject prefab = new GameObject("StatItem");
		RectTransform prefabRect = (RectTransform)prefab.AddComponent(typeof(RectTransform));
		prefabRect.sizeDelta = new Vector2(200, 40);
		Resources.Register("UI/WidgetTestItem", prefab);
		GameObject listObject = new GameObject("StatList_Test");
		new GameObject("group").transform.SetParent(listObject.transform);
		listObject.AddComponent(typeof(UIList));

		UIList list = UIListComponent.Get("StatList_Test");
		UIListManager manager = list.Managers["group"];
		List<string> ids = new List<string>();
		List<GameObject> items = new List<GameObject>();
		manager.SetItemResource("UI/WidgetTestItem");
		manager.SetItemSetupCallback((id, item) => { ids.Add(id); items.Add(item); });
		manager.AddItems(new string[] {"X1", "X2"});
		manager.SyncList();
		list.Sync(true);
		Assert.Equal(new[] {"X1", "X2"}, ids);
		Assert.NotSame(items[0], items[1]);
		Assert.Same(listObject.transform.GetChild(0), items[1].transform.parent);
		// Items stack downward by the prefab's 40-pixel height: the first sits at y 0, the second
		// at -40, both under the "group" child.
		Assert.Equal(0f, items[0].transform.localPosition.y);
		Assert.Equal(-40f, items[1].transform.localPosition.y);

		List<GameObject> first = new List<GameObject>(items);
		// Removed items leave the group. Adding two ids again hands back the same two objects in
		// the same order, which shows they came from the pool.
		manager.RemoveAllItems();
		Assert.NotSame(listObject.transform.GetChild(0), first[0].transform.parent);
		ids.Clear();
		items.Clear();
		manager.AddItems(new List<string> {"0", "1"});
		manager.SyncList();
		Assert.Equal(new[] {"0", "1"}, ids);
		Assert.Equal(first, items);
		Assert.Same(listObject.transform.GetChild(0), items[0].transform.parent);
	}

	[Fact]
	public void JoystickDeflectionAndAngleFollowTheDrag() {
		EngineLoop.Reset();
		new GameObject("Joystick").AddComponent(typeof(Joystick));
		Joystick stick = JoystickComponent.Get("Joystick");

		stick.OnPointerDown(Pointer(0, 0));
		Assert.True(stick.Held);
		Assert.Equal(0f, stick.Deflection);
		// 20 pixels of a 100 pixel radius stays inside the 0.3 dead zone that moves nobody.
		stick.OnDrag(Pointer(20, 0));
		// Deflection is distance over the 100-pixel radius (20 / 100 = 0.2). The angle runs
		// clockwise from up, so +x reads 90, -x 270 and -y 180.
		Assert.Equal(0.2f, stick.Deflection, 3);
		Assert.Equal(90f, stick.Angle, 3);
		stick.OnDrag(Pointer(-300, 0));
		// A 300-pixel drag is clamped to full deflection 1.
		Assert.Equal(1f, stick.Deflection);
		Assert.Equal(270f, stick.Angle, 3);
		Assert.Equal(-1f, stick.Direction.x, 3);
		stick.OnDrag(Pointer(0, -50));
		Assert.Equal(0.5f, stick.Deflection, 3);
		Assert.Equal(180f, stick.Angle, 3);
		// Releasing zeroes the deflection but keeps the last angle. A new press at (30, 30) sets
		// 45 at once, before any drag.
		stick.OnPointerUp(Pointer(0, -50));
		Assert.False(stick.Held);
		Assert.Equal(0f, stick.Deflection);
		Assert.Equal(180f, stick.Angle, 3);

		stick.OnPointerDown(Pointer(30, 30));
		Assert.Equal(45f, stick.Angle, 3);
		stick.Release();
		Assert.False(stick.Held);
		Assert.Equal(0f, stick.Deflection);
	}

	[Fact]
	public void ButtonClicksReportsPressAndDragAndIgnoresInputWhileDisabled() {
		EngineLoop.Reset();
		GameObject root = new GameObject("Classes");
		GameObject fire = new GameObject("ActFire");
		fire.transform.SetParent(root.transform);
		GameObject hidden = new GameObject("GameClassItem_1");
		hidden.transform.SetParent(root.transform);
		hidden.AddComponent(typeof(UIButton));
		hidden.SetActive(false);
		List<string> clicks = new List<string>();
		UIButton button = UIButtonComponent.AssignClickCallback("ActFire", value => clicks.Add(value), "fire");
		Assert.Same(button, UIButtonComponent.Get("ActFire"));
		Dictionary<string, UIButton> all = UIButtonComponent.GetAll(root);
		// The count of 2 includes the inactive GameClassItem_1.
		Assert.Equal(2, all.Count);
		Assert.Same(button, all["ActFire"]);

		Assert.Equal(0, button.GetState());
		button.OnPointerDown(Pointer(0, 0));
		// The first read after a press gives 2, later reads while held give 1, and 0 once
		// released.
		Assert.Equal(2, button.GetState());
		Assert.Equal(1, button.GetState());
		button.OnDrag(Pointer(30, -40));
		Assert.True(button.PressStateEvent > 0);
		// The drag offset is stored in pixels divided by Screen.dpi and is cleared on release,
		// when the click callback gets its value.
		Assert.Equal(new Vector2(30, -40) / Screen.dpi, button.DragOffset);
		Assert.Empty(clicks);
		button.OnPointerUp(Pointer(30, -40));
		Assert.Equal(new[] {"fire"}, clicks);
		Assert.Equal(0, button.GetState());
		Assert.Equal(0, button.PressStateEvent);
		Assert.Equal(Vector2.zero, button.DragOffset);

		// A tap released before anyone looked still reads as a new press once.
		button.OnPointerDown(Pointer(0, 0));
		button.OnPointerUp(Pointer(0, 0));
		Assert.Equal(2, button.GetState());
		Assert.Equal(0, button.GetState());

		// While disabled, a press and release change nothing: the state stays 0 and no third click
		// is added.
		button.enabled = false;
		button.OnPointerDown(Pointer(0, 0));
		button.OnPointerUp(Pointer(0, 0));
		Assert.Equal(0, button.GetState());
		Assert.Equal(2, clicks.Count);
	}
}
