// Stands in for NGUI's UITweener, TweenAlpha and TweenHeight: values moved over the engine clock, advanced each Update.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[System.NonSerialized] float mFactor = 0f;
	[System.NonSerialized] float mSign = 1f;
	[System.NonSerialized] float mDelayLeft = -1f;

	/// <summary>How far along the tween is, 0 to 1.</summary>
	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	public AnimationOrTween.Direction direction { get { return mSign < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; } }

	float amountPerDelta { get { return duration > 0f ? 1f / duration : 1000f; } }

	void Update ()
	{
		float dt = Time.deltaTime;
		if (mDelayLeft < 0f) mDelayLeft = delay;
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= dt;
			if (mDelayLeft > 0f) return;
			dt = -mDelayLeft;
			mDelayLeft = 0f;
		}

		mFactor += amountPerDelta * dt * mSign;
		bool finished = false;
		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 2f - mFactor; mSign = -mSign; }
			else if (mFactor < 0f) { mFactor = -mFactor; mSign = -mSign; }
		}
		else if (mFactor >= 1f || mFactor <= 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			finished = true;
		}

		Sample(mFactor, finished);

		if (finished)
		{
			enabled = false;
			if (onFinished.Count > 0)
			{
				UITweener prev = current;
				current = this;
				try { EventDelegate.Execute(onFinished); }
				finally { current = prev; }
			}
		}
	}

	/// <summary>Applies the value at this point of the tween, eased by the method.</summary>
	public void Sample (float factor, bool isFinished)
	{
		float f = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn: f = f * f; break;
			case Method.EaseOut: f = 1f - (1f - f) * (1f - f); break;
			case Method.EaseInOut: f = f * f * (3f - 2f * f); break;
			case Method.BounceIn: f = 1f - Bounce(1f - f); break;
			case Method.BounceOut: f = Bounce(f); break;
		}
		OnUpdate(f, isFinished);
	}

	/// <summary>Rises to 1 and bounces twice on it before settling.</summary>
	static float Bounce (float f)
	{
		if (f < 0.6f) return f * f / 0.36f;
		if (f < 0.85f) { float d = (f - 0.725f) / 0.125f; return 1f - 0.15f * (1f - d * d); }
		float e = (f - 0.925f) / 0.075f;
		return 1f - 0.04f * (1f - e * e);
	}

	protected abstract void OnUpdate (float factor, bool isFinished);

	public void PlayForward () { Play(true); }
	public void PlayReverse () { Play(false); }

	/// <summary>Plays on from where it is, towards the end (forward) or the start.</summary>
	public void Play (bool forward)
	{
		mSign = forward ? 1f : -1f;
		mDelayLeft = -1f;
		enabled = true;
	}

	/// <summary>Back to the start of the current direction, showing that value.</summary>
	public void ResetToBeginning ()
	{
		mDelayLeft = -1f;
		mFactor = mSign < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>The tween of that kind on the object (added if missing), restarted forward for the duration.</summary>
	public static T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mDelayLeft = -1f;
		comp.mFactor = 0f;
		comp.mSign = 1f;
		comp.duration = duration;
		comp.delay = 0f;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	[System.NonSerialized] UIRect mRect;
	[System.NonSerialized] float mAlpha = 1f;

	/// <summary>The rect it fades: on the object, else the first below it.</summary>
	UIRect cachedRect
	{
		get
		{
			if (mRect == null) mRect = GetComponent<UIRect>();
			if (mRect == null) mRect = GetComponentInChildren<UIRect>();
			return mRect;
		}
	}

	public float value
	{
		get { UIRect r = cachedRect; return r != null ? r.alpha : mAlpha; }
		set { UIRect r = cachedRect; if (r != null) r.alpha = value; else mAlpha = value; }
	}

	protected override void OnUpdate (float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	/// <summary>Fades the object from its current alpha to alpha over the duration; at once when the duration is 0.</summary>
	public static TweenAlpha Begin (GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	[System.NonSerialized] UIWidget mWidget;

	UIWidget cachedWidget { get { if (mWidget == null) mWidget = GetComponent<UIWidget>(); return mWidget; } }

	public int value
	{
		get { return cachedWidget != null ? cachedWidget.height : 0; }
		set { if (cachedWidget != null) cachedWidget.height = value; }
	}

	protected override void OnUpdate (float factor, bool isFinished)
	{
		value = Mathf.RoundToInt(from * (1f - factor) + to * factor);
	}

	/// <summary>Changes the widget's height to height over the duration; at once when the duration is 0.</summary>
	public static TweenHeight Begin (UIWidget widget, float duration, int height)
	{
		TweenHeight comp = UITweener.Begin<TweenHeight>(widget.gameObject, duration);
		comp.from = widget.height;
		comp.to = height;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
