using UnityEngine;

/// <summary>
/// Plays named clips of the current animation set on this object's SpriteRenderer; the attached
/// renderer (the weapon) follows the same frames and visibility. There is no art, so a clip's
/// length is fixed by its name: Walk_* 8 frames, Idle 25, any other (Throw_, Death_, Switch_) 8.
/// Mode 0 loops, 1 plays once and then GetCurrentState() is "", -1 holds the frame set by GoTo.
/// </summary>
public class SpriteAnimator : MonoBehaviour {
	public float FrameRate = 0;

	SpriteRenderer attached = null;
	string clip = "";
	int mode = 0;
	float frame = 0;

	// The sets name sprite sheets only, and there is no art to draw from them.
	public void SetAnimation(string set) { }
	public void SetAttachedAnimation(string set) { }
	public void SetAttached(SpriteRenderer r) { attached = r; }

	public void PlayAnimation(string name, int startFrame, int playMode) {
		clip = name;
		frame = startFrame;
		mode = playMode;
	}

	public void GoTo(uint f) { frame = f; }
	public uint GetCurrentFrame() { return (uint)frame; }
	/// <summary>The clip playing or held; "" once a one-shot clip has ended.</summary>
	public string GetCurrentState() { return clip; }

	public void SetVisible(bool visible) {
		((SpriteRenderer)GetComponent(typeof(SpriteRenderer))).enabled = visible;
		if(attached) attached.enabled = visible;
	}

	public bool IsVisible() { return ((SpriteRenderer)GetComponent(typeof(SpriteRenderer))).enabled; }

	public virtual void Update() {
		if(mode < 0 || clip == "") return;
		frame += Time.deltaTime * FrameRate;
		int length = clip == "Idle" ? 25 : 8;
		if(frame < length) return;
		if(mode == 0) frame %= length;
		else {
			frame = length - 1;
			clip = "";
		}
	}
}
