// Stands in for NGUI's EventDelegate: a method named on a target (with the values for its parameters) or a callback, run on an event.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback ();

	[System.Serializable]
	public class Parameter
	{
		public Object obj;
		public string field;
		[System.NonSerialized] object mValue;
		[System.NonSerialized] bool mHasValue;

		public Parameter () { }
		public Parameter (Object obj, string field) { this.obj = obj; this.field = field; }
		public Parameter (object val) { value = val; }

		/// <summary>A set value, else the named field or property of obj, else obj itself.</summary>
		public object value
		{
			get
			{
				if (mHasValue) return mValue;
				if (obj != null && !string.IsNullOrEmpty(this.field))
				{
					System.Type t = obj.GetType();
					FieldInfo f = t.GetField(this.field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f != null) return f.GetValue(obj);
					PropertyInfo p = t.GetProperty(this.field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (p != null) return p.GetValue(obj, null);
				}
				return obj;
			}
			set { mValue = value; mHasValue = true; }
		}
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;
	public bool oneShot = false;

	[System.NonSerialized] Callback mCachedCallback;

	public EventDelegate () { }
	public EventDelegate (Callback call) { Set(call); }
	public EventDelegate (MonoBehaviour target, string methodName) { Set(target, methodName); }

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mParameters = null; } }
	public string methodName { get { return mMethodName; } set { mMethodName = value; mParameters = null; } }

	MethodInfo FindMethod ()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
		for (System.Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (m != null) return m;
		}
		return null;
	}

	/// <summary>One slot per parameter of the named method, to be filled before the event fires.</summary>
	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null)
			{
				MethodInfo m = FindMethod();
				int n = m != null ? m.GetParameters().Length : 0;
				mParameters = new Parameter[n];
				for (int i = 0; i < n; ++i) mParameters[i] = new Parameter();
			}
			return mParameters;
		}
	}

	public void Set (Callback call)
	{
		mCachedCallback = call;
		if (call != null && call.Target is MonoBehaviour)
		{
			mTarget = (MonoBehaviour)call.Target;
			mMethodName = call.Method.Name;
		}
		else { mTarget = null; mMethodName = null; }
		mParameters = null;
	}

	public void Set (MonoBehaviour target, string methodName)
	{
		mCachedCallback = null;
		mTarget = target;
		mMethodName = methodName;
		mParameters = null;
	}

	/// <summary>Runs the callback or the named method with the parameters' values; false when there is nothing to run.</summary>
	public bool Execute ()
	{
		if (mCachedCallback != null) { mCachedCallback(); return true; }
		MethodInfo m = FindMethod();
		if (m == null)
		{
			if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
				Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		ParameterInfo[] infos = m.GetParameters();
		object[] args = null;
		if (infos.Length > 0)
		{
			Parameter[] ps = parameters;
			args = new object[infos.Length];
			for (int i = 0; i < infos.Length; ++i)
			{
				object v = i < ps.Length ? ps[i].value : null;
				if (v is Component && infos[i].ParameterType == typeof(GameObject)) v = ((Component)v).gameObject;
				else if (v is GameObject && typeof(Component).IsAssignableFrom(infos[i].ParameterType)) v = ((GameObject)v).GetComponent(infos[i].ParameterType);
				args[i] = v;
			}
		}
		object result = m.Invoke(m.IsStatic ? null : mTarget, args);
		if (result is System.Collections.IEnumerator && mTarget != null) mTarget.StartCoroutine((System.Collections.IEnumerator)result);
		return true;
	}

	public override string ToString ()
	{
		if (mTarget != null) return mTarget.GetType().Name + "/" + mMethodName;
		return mCachedCallback != null ? "[delegate]" : null;
	}

	/// <summary>Runs every delegate of the list; one-shot ones are removed after running.</summary>
	public static void Execute (List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null) del.Execute();
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del != null && del.oneShot) { list.RemoveAt(i); continue; }
			++i;
		}
	}

	public static EventDelegate Add (List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		// In this stub a second delegate is added even when the list already holds one for the
		// same callback, unlike NGUI, which returns the delegate already in the list.
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	/// <summary>Makes the callback the only delegate of the list.</summary>
	public static EventDelegate Set (List<EventDelegate> list, Callback callback)
	{
		if (list != null) list.Clear();
		return Add(list, callback);
	}

	public static void Add (List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null && ev != null) list.Add(ev);
	}
}
