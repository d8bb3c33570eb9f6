// Stands in for NGUI's UIPanel and UIDrawCall.Clipping: a panel's alpha, depth and clip region (what of its content is in view).
using UnityEngine;

public class UIDrawCall
{
	public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;
	[SerializeField] int mDepth = 0;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	public int depth { get { return mDepth; } set { mDepth = value; } }

	public UIDrawCall.Clipping clipping { get { return mClipping; } set { mClipping = value; } }

	/// <summary>Clip rectangle in the panel's space: centre x, y and size z, w.</summary>
	public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

	/// <summary>How far the content has scrolled; moves the clip region opposite to the panel's own moves.</summary>
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

	public Vector4 finalClipRegion
	{
		get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
	}

	/// <summary>Whether any part of the widget falls inside the clip region (always, when not clipping).</summary>
	public bool IsVisible (UIWidget w)
	{
		if (w == null || !w.gameObject.activeInHierarchy) return false;
		if (mClipping == UIDrawCall.Clipping.None || mClipping == UIDrawCall.Clipping.ConstrainButDontClip) return true;

		Vector4 cr = finalClipRegion;
		float minX = cr.x - cr.z * 0.5f, maxX = cr.x + cr.z * 0.5f;
		float minY = cr.y - cr.w * 0.5f, maxY = cr.y + cr.w * 0.5f;
		Vector3[] corners = w.localCorners;
		Vector3 a = cachedTransform.InverseTransformPoint(w.cachedTransform.TransformPoint(corners[0]));
		Vector3 b = cachedTransform.InverseTransformPoint(w.cachedTransform.TransformPoint(corners[2]));
		return Mathf.Max(a.x, b.x) >= minX && Mathf.Min(a.x, b.x) <= maxX && Mathf.Max(a.y, b.y) >= minY && Mathf.Min(a.y, b.y) <= maxY;
	}

	/// <summary>
	/// The move that brings content spanning min..max back inside the clip region. Content larger
	/// than the region only has to cover it. Positive y: the content hangs below the region's
	/// bottom edge or, when taller, was pulled down past its top.
	/// </summary>
	public virtual Vector3 CalculateConstrainOffset (Vector2 min, Vector2 max)
	{
		Vector4 cr = finalClipRegion;
		return new Vector3(Constrain(min.x, max.x, cr.x, cr.z), Constrain(min.y, max.y, cr.y, cr.w), 0f);
	}

	static float Constrain (float min, float max, float centre, float size)
	{
		float lo = centre - size * 0.5f, hi = centre + size * 0.5f;
		if (max - min > size)
		{
			// Taller than the area: the area may slide anywhere inside the content.
			if (min > lo) return lo - min;
			if (max < hi) return hi - max;
			return 0f;
		}
		if (min < lo) return lo - min;
		if (max > hi) return hi - max;
		return 0f;
	}
}
