/*
 * On each enable, hides the panel if it fades in, then after 0.1 seconds resets the scroll view,
 * rewinds any attached alpha tween and fades the panel to full opacity over 0.5 seconds.
 */
using UnityEngine;
using System.Collections;

public class OnEnableResetClipping : MonoBehaviour
{
    public UIScrollView Scrollview;
    public bool FadeIn = false;
    public UIPanel Panel;

    public void OnEnable()
    {
        StartCoroutine(Reset());
        if(FadeIn)
        {
            if (Panel == null)
                Panel = this.GetComponent<UIPanel>();
            // Alpha is zeroed at once, so the panel stays hidden during the delay before the fade
            // starts.
            Panel.alpha = 0;
        }
    }

    private IEnumerator Reset()
    {
        yield return new WaitForSeconds(0.1f);
        Scrollview.ResetPosition();

        TweenAlpha PrevTween = this.GetComponent<TweenAlpha>();
        if(PrevTween != null)
        {
            PrevTween.ResetToBeginning();
        }

        if(FadeIn)
        {          
            TweenAlpha.Begin(this.gameObject, 0.5f, 1);      
        }
    }
}
