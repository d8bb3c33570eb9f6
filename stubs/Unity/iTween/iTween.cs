// Stands in for iTween: Hash, and ValueTo/MoveTo/MoveFrom tweens run over the engine clock with their easing and callbacks.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc, linear, spring,
		easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack,
		easeInElastic, easeOutElastic, easeInOutElastic, punch
	}

	/// <summary>Name, value pairs into a table.</summary>
	public static Hashtable Hash (params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2) table.Add(args[i], args[i + 1]);
		return table;
	}

	/// <summary>Tweens a number from "from" to "to", sending each value to the "onupdate" method.</summary>
	public static void ValueTo (GameObject target, Hashtable args) { Launch(target, args, "value"); }

	/// <summary>Moves the object to "position" or the given "x", "y", "z" ("islocal" for local space).</summary>
	public static void MoveTo (GameObject target, Hashtable args) { Launch(target, args, "moveto"); }

	/// <summary>Puts the object at the given place at once and moves it back to where it was.</summary>
	public static void MoveFrom (GameObject target, Hashtable args) { Launch(target, args, "movefrom"); }

	[System.NonSerialized] string mKind;
	[System.NonSerialized] Hashtable mArgs;
	[System.NonSerialized] float mTime = 1f, mDelay, mElapsed;
	[System.NonSerialized] EaseType mEase = EaseType.easeOutExpo;
	[System.NonSerialized] bool mLocal, mStarted;
	[System.NonSerialized] float mFrom, mTo;
	[System.NonSerialized] Vector3 mFromV, mToV;

	/// <summary>
	/// Keys such as speed, looptype, onstart and ignoretimescale are copied but never read, so a
	/// tween here always runs once over its time on Time.deltaTime, whereas iTween honours them.
	/// </summary>
	static void Launch (GameObject target, Hashtable args, string kind)
	{
		if (target == null || args == null) return;
		Hashtable clean = new Hashtable();
		foreach (DictionaryEntry e in args)
		{
			object v = e.Value;
			if (v is int || v is double || v is long) v = System.Convert.ToSingle(v);
			clean[e.Key.ToString().ToLowerInvariant()] = v;
		}
		iTween tw = target.AddComponent<iTween>();
		tw.mKind = kind;
		tw.mArgs = clean;
		if (clean.Contains("time")) tw.mTime = (float)clean["time"];
		if (clean.Contains("delay")) tw.mDelay = (float)clean["delay"];
		if (clean.Contains("easetype"))
		{
			object ease = clean["easetype"];
			tw.mEase = ease is EaseType ? (EaseType)ease : (EaseType)System.Enum.Parse(typeof(EaseType), ease.ToString(), true);
		}
		tw.mLocal = clean.Contains("islocal") && (bool)clean["islocal"];
		if (kind == "movefrom")
		{
			Vector3 here = tw.mLocal ? target.transform.localPosition : target.transform.position;
			tw.mToV = here;
			tw.mFromV = tw.Target(here);
			tw.SetPosition(tw.mFromV);
		}
	}

	Vector3 Target (Vector3 basis)
	{
		if (mArgs.Contains("position")) basis = (Vector3)mArgs["position"];
		if (mArgs.Contains("x")) basis.x = (float)mArgs["x"];
		if (mArgs.Contains("y")) basis.y = (float)mArgs["y"];
		if (mArgs.Contains("z")) basis.z = (float)mArgs["z"];
		return basis;
	}

	void SetPosition (Vector3 p)
	{
		if (mLocal) transform.localPosition = p;
		else transform.position = p;
	}

	void Begin ()
	{
		mStarted = true;
		if (mKind == "value")
		{
			mFrom = mArgs.Contains("from") ? (float)mArgs["from"] : 0f;
			mTo = mArgs.Contains("to") ? (float)mArgs["to"] : 0f;
		}
		else if (mKind == "moveto")
		{
			mFromV = mLocal ? transform.localPosition : transform.position;
			mToV = Target(mFromV);
		}
	}

	void Update ()
	{
		if (mArgs == null) return;
		mElapsed += Time.deltaTime;
		if (mElapsed < mDelay) return;
		if (!mStarted) Begin();
		float t = mTime > 0f ? Mathf.Clamp01((mElapsed - mDelay) / mTime) : 1f;
		float e = t >= 1f ? 1f : Ease(mEase, t);

		if (mKind == "value")
		{
			float v = mFrom + (mTo - mFrom) * e;
			if (mArgs.Contains("onupdate")) Send("onupdatetarget", (string)mArgs["onupdate"], v);
		}
		else
		{
			SetPosition(mFromV + (mToV - mFromV) * e);
			// A move's onupdate is sent here with no argument and any onupdateparams is ignored,
			// whereas iTween passes that value to the method.
			if (mArgs.Contains("onupdate")) Send("onupdatetarget", (string)mArgs["onupdate"], null);
		}

		if (t >= 1f)
		{
			mArgs.Remove("onupdate");
			if (mArgs.Contains("oncomplete")) Send("oncompletetarget", (string)mArgs["oncomplete"], mArgs["oncompleteparams"]);
			mArgs = null;
			Destroy(this);
		}
	}

	void Send (string targetKey, string method, object value)
	{
		GameObject go = mArgs.Contains(targetKey) ? mArgs[targetKey] as GameObject : gameObject;
		if (go == null) return;
		if (value == null) go.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>The eased share of the way at time t (0 to 1).</summary>
	static float Ease (EaseType type, float t)
	{
		string name = type.ToString();
		if (type == EaseType.linear) return t;
		if (type == EaseType.spring) return 1f - Mathf.Exp(-6f * t) * Mathf.Cos(3f * Mathf.PI * t);
		if (type == EaseType.punch) return Mathf.Sin(Mathf.PI * t) * (1f - t);
		if (name.StartsWith("easeInOut")) return t < 0.5f ? In(name.Substring(9), 2f * t) * 0.5f : 1f - In(name.Substring(9), 2f - 2f * t) * 0.5f;
		if (name.StartsWith("easeIn")) return In(name.Substring(6), t);
		return 1f - In(name.Substring(7), 1f - t);
	}

	/// <summary>The ease-in curve of a family; ease-out and in-out are built from it.</summary>
	static float In (string family, float t)
	{
		switch (family)
		{
			case "Quad": return t * t;
			case "Cubic": return t * t * t;
			case "Quart": return t * t * t * t;
			case "Quint": return t * t * t * t * t;
			case "Sine": return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			case "Expo": return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case "Circ": return 1f - Mathf.Sqrt(Mathf.Max(0f, 1f - t * t));
			case "Back": return t * t * (2.7f * t - 1.7f);
			case "Elastic": return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * 2f * Mathf.PI / 0.3f);
			case "Bounce":
				// Four falling arcs of shrinking height, read from the end.
				float u = 1f - t;
				if (u < 0.36f) return 1f - u * u / 0.1296f;
				if (u < 0.73f) { float d = (u - 0.545f) / 0.185f; return 0.25f * (1f - d * d); }
				float e = (u - 0.865f) / 0.135f;
				return 0.06f * Mathf.Max(0f, 1f - e * e);
		}
		return t;
	}
}
