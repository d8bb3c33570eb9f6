/*
 * Base behaviour for a panel inside a parent View. On transition in, the main subview records
 * itself as the parent's open subview and shows; every other subview hides. Visibility is set
 * through panel alpha only.
 */
using UnityEngine;

public class SubView : MonoBehaviour
{
    public string SubViewName;

    public View _parentView;

    public bool isMainSubView = false;

    public UIPanel _subViewPanel;

    public virtual void onTransitionInStart(viewData _viewData = null)
    {
        if (isMainSubView)
        {
            _parentView._currentSubViewOpen = this;
            show();
        }
        else
        {
            hide();
        }
    }

    public virtual void onTransitionOutStart()
    {

    }

    public virtual void hide()
    {
        _subViewPanel.alpha = 0;
    }

    public virtual void show(viewData data = null)
    {
        _subViewPanel.alpha = 1;
    }
}
