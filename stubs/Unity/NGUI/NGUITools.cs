// Stands in for NGUI's NGUITools and UICamera: adding, showing and destroying UI objects, and the pointer state.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	/// <summary>A new empty object under the parent.</summary>
	public static GameObject AddChild (GameObject parent)
	{
		GameObject go = new GameObject();
		Place(go, parent);
		return go;
	}

	/// <summary>A copy of the prefab under the parent, named as the prefab, at the parent's origin.</summary>
	public static GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go == null) return null;
		go.name = prefab.name;
		Place(go, parent);
		return go;
	}

	static void Place (GameObject go, GameObject parent)
	{
		if (parent == null) return;
		Transform t = go.transform;
		t.SetParent(parent.transform, false);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	/// <summary>Destroys an object; a game object (or a transform's) leaves its parent at once, so child lists no longer hold it.</summary>
	public static void Destroy (Object obj)
	{
		if (obj == null) return;
		if (obj is Transform) obj = ((Transform)obj).gameObject;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.SetParent(null, false);
		Object.Destroy(obj);
	}

	public static void DestroyChildren (this Transform t)
	{
		if (t == null) return;
		List<GameObject> children = new List<GameObject>();
		for (int i = 0; i < t.childCount; ++i) children.Add(t.GetChild(i).gameObject);
		foreach (GameObject go in children) Destroy(go);
	}

	/// <summary>The component on the object or the nearest of its parents.</summary>
	public static T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;
		// Look up the whole chain first: on a placeholder GetComponent adds what it is asked for,
		// so that happens only when no parent holds one.
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T[] comps = t.gameObject.GetComponents<T>();
			if (comps.Length > 0) return comps[0];
		}
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static T FindInParents<T> (Transform trans) where T : Component
	{
		return trans != null ? FindInParents<T>(trans.gameObject) : null;
	}

	/// <summary>A random whole number from min to max, both included.</summary>
	public static int RandomRange (int min, int max)
	{
		if (min == max) return min;
		return Random.Range(min, max + 1);
	}

	/// <summary>Bounds of the active widgets under content, in relativeTo's space.</summary>
	internal static Bounds CalculateRelativeWidgetBounds (Transform relativeTo, Transform content)
	{
		bool any = false;
		Bounds b = new Bounds();
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (Vector3 c in w.localCorners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(w.cachedTransform.TransformPoint(c));
				p.z = 0f;
				if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}
}

public class UICamera : MonoBehaviour
{
	/// <summary>The object under the pointer (or given focus).</summary>
	public static GameObject hoveredObject;

	/// <summary>Where the last press or click landed; the player sets it before a click.</summary>
	public static Vector3 lastWorldPosition = Vector3.zero;

	/// <summary>The object holding keyboard focus.</summary>
	public static GameObject selectedObject;
}
