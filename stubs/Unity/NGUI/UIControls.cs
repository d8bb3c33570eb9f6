// Stands in for NGUI's input controls: UIButton, UIToggle, UIInput, UIPopupList and UIProgressBar, each running its onChange/onClick/onSubmit delegates.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public GameObject tweenTarget;
	public Color defaultColor = Color.white;
	public Color disabledColor = Color.grey;

	[SerializeField] bool mEnabled = true;

	/// <summary>A disabled button ignores clicks and shows its disabled colour.</summary>
	public bool isEnabled
	{
		get { return mEnabled && enabled; }
		set { mEnabled = value; UpdateColor(true); }
	}

	/// <summary>Tints the target widget with the colour of the current state.</summary>
	public void UpdateColor (bool instant)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		UIWidget w = go.GetComponent<UIWidget>();
		if (w == null) return;
		Color c = isEnabled ? defaultColor : disabledColor;
		c.a = w.alpha;
		w.color = c;
	}

	void OnClick ()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}

	public override string ScreenText ()
	{
		return isEnabled ? null : "disabled";
	}
}

public class UIToggle : MonoBehaviour
{
	public static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	/// <summary>Toggles sharing a non-zero group are exclusive: turning one on turns the others off.</summary>
	public int group = 0;
	public bool optionCanBeNone = false;
	public UIWidget activeSprite;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] bool mIsActive = false;
	[System.NonSerialized] bool mStarted;

	public bool value
	{
		get { return mIsActive; }
		set { Set(value); }
	}

	void Start () { mStarted = true; }
	void OnEnable () { if (!list.Contains(this)) list.Add(this); }
	void OnDisable () { list.Remove(this); }

	void OnClick ()
	{
		if (!enabled) return;
		if (mIsActive && group != 0 && !optionCanBeNone) return;
		value = !mIsActive;
	}

	public void Set (bool state) { Set(state, true); }

	/// <summary>Changes the state; with notify, once started, the onChange delegates run with current set to this toggle.</summary>
	public void Set (bool state, bool notify)
	{
		if (mIsActive == state) return;
		mIsActive = state;
		if (state && group != 0)
		{
			foreach (UIToggle other in list.ToArray())
				if (other != this && other.group == group && other.mIsActive) other.Set(false, notify);
		}
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		if (notify && mStarted && onChange.Count > 0)
		{
			UIToggle prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = prev; }
		}
	}

	public override string ScreenText ()
	{
		return mIsActive ? "on" : "off";
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;
	public static UIInput selection;

	public UILabel label;
	public string defaultText = "";
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mValue = "";

	/// <summary>The typed text; a change shows on the label and runs onChange.</summary>
	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			if (label != null) label.text = value.Length > 0 ? value : defaultText;
			Run(onChange);
		}
	}

	/// <summary>Whether the input holds the keyboard focus; selecting one unselects the last.</summary>
	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (value) { selection = this; UICamera.selectedObject = gameObject; }
			else if (selection == this) { selection = null; if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null; }
		}
	}

	/// <summary>Enter pressed: the onSubmit delegates run with current set to this input.</summary>
	public void Submit ()
	{
		Run(onSubmit);
	}

	void Run (List<EventDelegate> delegates)
	{
		if (delegates.Count == 0) return;
		UIInput prev = current;
		current = this;
		try { EventDelegate.Execute(delegates); }
		finally { current = prev; }
	}

	void OnClick () { isSelected = true; }

	public override string ScreenText ()
	{
		return "input \"" + mValue + "\"" + (isSelected ? " selected" : "");
	}
}

public class UIPopupList : MonoBehaviour
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;

	/// <summary>The chosen item; choosing runs onChange with current set to this list.</summary>
	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (onChange.Count == 0) return;
			UIPopupList prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = prev; }
		}
	}

	public void Clear () { items.Clear(); }

	public void AddItem (string text) { items.Add(text); }

	public override string ScreenText ()
	{
		return "popup \"" + mSelectedItem + "\" of [" + string.Join(", ", items) + "]";
	}
}

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float mValue = 1f;

	/// <summary>0 to 1; a sprite in front shows it as its fill.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
			if (sprite != null) sprite.fillAmount = v;
			if (onChange.Count == 0) return;
			UIProgressBar prev = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = prev; }
		}
	}

	public override string ScreenText ()
	{
		return "progress " + mValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
	}
}
