// Stands in for NGUI's UIRect, UIWidget, UIBasicSprite, UISprite and UITexture: what a widget shows, its size, colour and alpha.
using UnityEngine;

/// <summary>
/// Keeps widget state as plain fields, clamps sizes to at least 2, keeps the aspect ratio when
/// width or height is set, and builds a short screen text from the sprite, texture, fill and alpha.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint () { }
		public AnchorPoint (float relative) { this.relative = relative; }
	}

	/// <summary>
	/// These anchor points are only stored: nothing in this stub moves or sizes the rect from their
	/// targets, unlike NGUI, which updates anchored rects from them.
	/// </summary>
	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }

	/// <summary>" alpha 0.50" when the alpha is below 1, otherwise empty.</summary>
	protected string AlphaText ()
	{
		return alpha < 1f ? " alpha " + alpha.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";
	}

	public override string ScreenText ()
	{
		string a = AlphaText();
		return a.Length > 0 ? a.Substring(1) : null;
	}
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;

	public Color color { get { return mColor; } set { mColor = value; } }

	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }

	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

	public int depth { get { return mDepth; } set { mDepth = value; } }

	public int width
	{
		get { return mWidth; }
		set
		{
			mWidth = Mathf.Max(2, value);
			if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			mHeight = Mathf.Max(2, value);
			if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
		}
	}

	/// <summary>Where the pivot sits inside the rectangle, (0,0) bottom-left to (1,1) top-right.</summary>
	public Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	/// <summary>Corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
			float x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	/// <summary>Without an atlas the native size is unknown: the size is kept, the position rounded to whole pixels.</summary>
	public virtual void MakePixelPerfect ()
	{
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		cachedTransform.localPosition = pos;
	}
}

public abstract class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected float mFillAmount = 1f;

	public Type type { get { return mType; } set { mType = value; } }

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}

	protected string FillText ()
	{
		return mType == Type.Filled || mFillAmount < 1f ? " fill " + mFillAmount.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";
	}
}

public class UISprite : UIBasicSprite
{
	[SerializeField] string mSpriteName;

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

	public override string ScreenText ()
	{
		bool named = !string.IsNullOrEmpty(mSpriteName);
		if (!named && FillText().Length == 0) return base.ScreenText();
		return (named ? "sprite " + mSpriteName : "sprite") + FillText() + AlphaText();
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }

	public override string ScreenText ()
	{
		if (mTexture == null) return base.ScreenText();
		string what = string.IsNullOrEmpty(mTexture.name) ? mTexture.width + "x" + mTexture.height : mTexture.name;
		return "texture " + what + FillText() + AlphaText();
	}
}
