// Stands in for NGUI's UIScrollView, SpringPanel, UICenterOnChild, UIDragScrollView and UIWrapContent: content moved inside a clipping panel.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public delegate void OnDragNotification ();

	/// <summary>Vertical unless set: most of the game's scroll views are lists.</summary>
	public Movement movement = Movement.Vertical;
	public bool restrictWithinPanel = true;

	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;
	public OnDragNotification onStoppedMoving;

	[System.NonSerialized] bool mPressed;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }
	public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	/// <summary>Bounds of the active widgets under the scroll view, in its own space.</summary>
	public Bounds bounds { get { return NGUITools.CalculateRelativeWidgetBounds(transform, transform); } }

	/// <summary>Moves the content by the amount; the clip region moves the other way so the panel's view stays put.</summary>
	public void MoveRelative (Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
	}

	/// <summary>Scrolls back so the content's top (or left) edge lines up with the clip region's.</summary>
	public void ResetPosition ()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
		UIPanel p = panel;
		Bounds b = bounds;
		if (p == null || b.size == Vector3.zero) return;
		Vector4 cr = p.finalClipRegion;
		float dx = canMoveHorizontally ? (cr.x - cr.z * 0.5f) - b.min.x : 0f;
		float dy = canMoveVertically ? (cr.y + cr.w * 0.5f) - b.max.y : 0f;
		MoveRelative(new Vector3(dx, dy, 0f));
	}

	/// <summary>Drag start (true) and release (false). On release the content springs back inside the panel.</summary>
	public void Press (bool pressed)
	{
		if (pressed == mPressed) return;
		mPressed = pressed;
		if (pressed)
		{
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
			if (onDragStarted != null) onDragStarted();
			return;
		}
		if (onDragFinished != null) onDragFinished();
		if (!RestrictWithinBounds(false) && onStoppedMoving != null) onStoppedMoving();
	}

	/// <summary>Moves the content by delta units along the axes it may move on (negative: down, or left).</summary>
	public void Scroll (float delta)
	{
		MoveRelative(new Vector3(canMoveHorizontally ? delta : 0f, canMoveVertically ? delta : 0f, 0f));
	}

	/// <summary>Brings the content back inside the clip region; false when it already is.</summary>
	public bool RestrictWithinBounds (bool instant)
	{
		UIPanel p = panel;
		if (p == null || !restrictWithinPanel) return false;
		Bounds b = bounds;
		Vector3 offset = p.CalculateConstrainOffset(b.min, b.max);
		if (!canMoveHorizontally) offset.x = 0f;
		if (!canMoveVertically) offset.y = 0f;
		if (offset.sqrMagnitude < 0.01f) return false;
		if (instant) { MoveRelative(offset); return true; }
		SpringPanel.Begin(gameObject, transform.localPosition + offset, 13f).onFinished = () => { if (onStoppedMoving != null) onStoppedMoving(); };
		return true;
	}
}

/// <summary>Slides a panel to a target position, moving its clip region along with it.</summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished ();

	public static SpringPanel current;

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update ()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;
		t.localPosition = after;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
		if (done)
		{
			enabled = false;
			if (onFinished != null)
			{
				current = this;
				onFinished();
				current = null;
			}
		}
	}

	public static SpringPanel Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

/// <summary>Springs the scroll view above it so a chosen child sits in the middle of the panel.</summary>
public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;

	[System.NonSerialized] GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	public void CenterOn (Transform target)
	{
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel == null || target == null) return;
		UIScrollView sv = panel.GetComponent<UIScrollView>();
		Vector4 cr = panel.finalClipRegion;
		Vector3 local = panel.cachedTransform.InverseTransformPoint(target.position);
		Vector3 offset = new Vector3(local.x - cr.x, local.y - cr.y, 0f);
		if (sv != null)
		{
			if (!sv.canMoveHorizontally) offset.x = 0f;
			if (!sv.canMoveVertically) offset.y = 0f;
		}
		mCenteredObject = target.gameObject;
		SpringPanel.Begin(panel.cachedGameObject, panel.cachedTransform.localPosition - offset, springStrength).onFinished = onFinished;
	}

	public override string ScreenText ()
	{
		return mCenteredObject != null ? "centred on " + mCenteredObject.name : null;
	}
}

/// <summary>Hands presses and drags on its object to the scroll view.</summary>
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnPress (bool pressed)
	{
		if (scrollView != null && enabled) scrollView.Press(pressed);
	}

	void OnDrag (Vector2 delta)
	{
		if (scrollView != null && enabled) scrollView.MoveRelative(new Vector3(scrollView.canMoveHorizontally ? delta.x : 0f, scrollView.canMoveVertically ? delta.y : 0f, 0f));
	}
}

/// <summary>Lays children out a fixed size apart for endless lists; the leaderboard holds one but lists through its grid.</summary>
public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;
	public bool cullContent = true;
}
