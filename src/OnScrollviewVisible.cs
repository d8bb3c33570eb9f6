/*
 * Plays a DOTween animation once this widget is visible inside a panel. Visibility is checked each
 * time the scroll view stops moving and once 0.3 seconds after every enable. The animation is
 * rewound on enable so it can play again, and the stop handler is removed on disable and destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class OnScrollviewVisible : MonoBehaviour
{
    public UIScrollView Scrollview;
    public UIPanel Panel;
    UIWidget _widget;

    public DOTweenAnimation Animation;
    
    
    private void OnEnable()
    {
        if (_widget == null)
            _widget = this.GetComponent<UIWidget>();

        if(Animation != null)
        {
            Animation.DORewind();
        }

        Scrollview.onStoppedMoving += CheckVisible;

        StartCoroutine(CheckVisibleInOne());
    }

    private void OnDisable()
    {
        // Removing the handler here keeps the scroll view from calling back into a disabled
        // object.
        Scrollview.onStoppedMoving -= CheckVisible;
    }

    private void OnDestroy()
    {
        Scrollview.onStoppedMoving -= CheckVisible;
    }

    public IEnumerator CheckVisibleInOne()
    {
        yield return new WaitForSeconds(0.3f);
        CheckVisible();
    }

    public void CheckVisible()
    {
        if (Panel.IsVisible(_widget) && Animation != null)
        {
            Animation.DOPlay();
        }
    }
}
