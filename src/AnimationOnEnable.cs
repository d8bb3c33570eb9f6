/*
 * Rewinds and replays the assigned DOTween animation every time the object becomes enabled.
 */
using UnityEngine;
using DG.Tweening;

public class AnimationOnEnable : MonoBehaviour {

    public DOTweenAnimation Animation;

	private void OnEnable()
    {
        Debug.Log("Enabled");
        if (Animation != null)
        {
            Animation.DORewind();
            Animation.DOPlay();
        }
    }
}
