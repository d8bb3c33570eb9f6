// Stands in for NGUI's UIGrid and UITable: children listed in order (sorted when asked) and laid out in cells or rows.
using System.Collections.Generic;
using UnityEngine;

public abstract class UILayout : MonoBehaviour
{
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public delegate void OnReposition ();

	public Sorting sorting = Sorting.None;
	/// <summary>Leaves inactive children out of the list.</summary>
	public bool hideInactive = false;
	/// <summary>Set it to lay the children out again at the end of the frame.</summary>
	public bool repositionNow = false;
	public System.Comparison<Transform> onCustomSort;
	public OnReposition onReposition;

	[System.NonSerialized] bool mStarted;

	/// <summary>The children in sibling order, sorted by the chosen sorting.</summary>
	public List<Transform> GetChildList ()
	{
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform c = t.GetChild(i);
			if (!hideInactive || c.gameObject.activeSelf) list.Add(c);
		}
		switch (sorting)
		{
			case Sorting.Alphabetic: Sort(list, (a, b) => string.CompareOrdinal(a.name, b.name)); break;
			case Sorting.Horizontal: Sort(list, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x)); break;
			case Sorting.Vertical: Sort(list, (a, b) => b.localPosition.y.CompareTo(a.localPosition.y)); break;
			case Sorting.Custom: if (onCustomSort != null) Sort(list, onCustomSort); break;
		}
		return list;
	}

	/// <summary>A stable sort: equal children keep their sibling order.</summary>
	static void Sort (List<Transform> list, System.Comparison<Transform> cmp)
	{
		List<Transform> copy = new List<Transform>(list);
		list.Sort((a, b) => { int r = cmp(a, b); return r != 0 ? r : copy.IndexOf(a).CompareTo(copy.IndexOf(b)); });
	}

	/// <summary>Places the active children in list order.</summary>
	public void Reposition ()
	{
		List<Transform> active = GetChildList().FindAll(c => c.gameObject.activeSelf);
		Layout(active);
		repositionNow = false;
		if (onReposition != null) onReposition();
	}

	protected abstract void Layout (List<Transform> children);

	protected virtual void Start ()
	{
		mStarted = true;
		Reposition();
	}

	void LateUpdate ()
	{
		if (repositionNow && mStarted) Reposition();
	}
}

public class UIGrid : UILayout
{
	public enum Arrangement { Horizontal, Vertical }

	/// <summary>Vertical unless set: the game's grids are lists.</summary>
	public Arrangement arrangement = Arrangement.Vertical;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>Cells left to right (or top to bottom), wrapping after maxPerLine.</summary>
	protected override void Layout (List<Transform> children)
	{
		int x = 0, y = 0;
		foreach (Transform t in children)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}

public class UITable : UILayout
{
	public enum Direction { Down, Up }

	/// <summary>0 puts every child in one row; 1 unless set, as the game's tables are lists.</summary>
	public int columns = 1;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;

	/// <summary>Rows as tall as their tallest child, columns as wide as their widest; top-left of each child at its cell.</summary>
	protected override void Layout (List<Transform> children)
	{
		int cols = columns > 0 ? columns : children.Count;
		int count = children.Count;
		Bounds[] bounds = new Bounds[count];
		float[] colWidth = new float[Mathf.Max(1, cols)];
		int rows = cols > 0 ? (count + cols - 1) / cols : 0;
		float[] rowHeight = new float[Mathf.Max(1, rows)];
		for (int i = 0; i < count; ++i)
		{
			bounds[i] = NGUITools.CalculateRelativeWidgetBounds(children[i], children[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
		}
		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < count; ++c)
			{
				int i = r * cols + c;
				Transform t = children[i];
				Bounds b = bounds[i];
				float top = padding.y + y;
				t.localPosition = direction == Direction.Down
					? new Vector3(padding.x + x - b.min.x, -top - b.max.y, t.localPosition.z)
					: new Vector3(padding.x + x - b.min.x, top - b.min.y, t.localPosition.z);
				x += colWidth[c] + padding.x * 2f;
			}
			y += rowHeight[r] + padding.y * 2f;
		}
	}
}
