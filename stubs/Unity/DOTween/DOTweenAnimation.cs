// Stands in for DOTween's DOTweenAnimation (DG.Tweening): a move, scale or fade set up on an object, rewound and played over the engine clock.
using UnityEngine;

namespace DG.Tweening
{
	public enum DOTweenAnimationType { None, Move, LocalMove, Scale, Fade }

	public class DOTweenAnimation : MonoBehaviour
	{
		public DOTweenAnimationType animationType = DOTweenAnimationType.None;
		public float duration = 1f;
		public float delay = 0f;
		public bool isRelative = false;
		public bool autoPlay = true;
		public float endValueFloat = 0f;
		public Vector3 endValueV3 = Vector3.zero;

		[System.NonSerialized] bool mCreated;
		[System.NonSerialized] bool mPlaying;
		[System.NonSerialized] float mElapsed;
		[System.NonSerialized] Vector3 mStartV3;
		[System.NonSerialized] float mStartFloat;

		/// <summary>Takes the start value from the object the first time the tween is needed.</summary>
		void Create ()
		{
			if (mCreated) return;
			mCreated = true;
			switch (animationType)
			{
				case DOTweenAnimationType.Move: mStartV3 = transform.position; break;
				case DOTweenAnimationType.LocalMove: mStartV3 = transform.localPosition; break;
				case DOTweenAnimationType.Scale: mStartV3 = transform.localScale; break;
				case DOTweenAnimationType.Fade: UIRect r = GetComponent<UIRect>(); mStartFloat = r != null ? r.alpha : 1f; break;
			}
		}

		void Start ()
		{
			if (autoPlay) DOPlay();
		}

		void Update ()
		{
			if (!mPlaying) return;
			mElapsed += Time.deltaTime;
			float t = duration > 0f ? (mElapsed - delay) / duration : 1f;
			if (mElapsed < delay) return;
			if (t >= 1f) { t = 1f; mPlaying = false; }
			Apply(t);
		}

		void Apply (float t)
		{
			switch (animationType)
			{
				case DOTweenAnimationType.Move: transform.position = Vector3.Lerp(mStartV3, isRelative ? mStartV3 + endValueV3 : endValueV3, t); break;
				case DOTweenAnimationType.LocalMove: transform.localPosition = Vector3.Lerp(mStartV3, isRelative ? mStartV3 + endValueV3 : endValueV3, t); break;
				case DOTweenAnimationType.Scale: transform.localScale = Vector3.Lerp(mStartV3, isRelative ? mStartV3 + endValueV3 : endValueV3, t); break;
				case DOTweenAnimationType.Fade:
					UIRect r = GetComponent<UIRect>();
					if (r != null) r.alpha = Mathf.Lerp(mStartFloat, endValueFloat, t);
					break;
			}
		}

		/// <summary>Plays on from where the tween stands.</summary>
		public void DOPlay ()
		{
			Create();
			mPlaying = true;
		}

		/// <summary>Stops the tween and puts the object back to its start value.</summary>
		public void DORewind ()
		{
			Create();
			mPlaying = false;
			mElapsed = 0f;
			Apply(0f);
		}

		public override string ScreenText ()
		{
			if (mPlaying) return "tween playing";
			return mCreated && mElapsed > 0f ? "tween done" : null;
		}
	}
}
