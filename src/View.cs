using UnityEngine;

/// <summary>
/// A screen under Main. Main opens it by its object's name and sends it the transition calls.
/// </summary>
public class View : MonoBehaviour
{
    public bool hasLoaded = false;

    [System.NonSerialized]
    public SubView _currentSubViewOpen;

    /// <summary>
    /// Set-up before the view is first opened; Main calls it when the scene starts.
    /// </summary>
    public virtual void Init()
    {
    }

    public virtual void selectionChanged(string selection)
    {
        Debug.Log(name + " selection: " + selection);
    }

    public virtual void onTransitionInStart(viewData _viewData = null)
    {
    }

    public virtual void onTransitionOutStart()
    {
    }

    /// <summary>
    /// Shows the SubView with that name, handing it the data, and hides the others.
    /// </summary>
    public void OpenSubView(string subViewName, viewData viewData = null)
    {
        foreach (SubView sub in GetComponentsInChildren<SubView>(true))
        {
            if (sub.SubViewName == subViewName)
            {
                _currentSubViewOpen = sub;
                sub.show(viewData);
            }
            else
            {
                sub.hide();
            }
        }
    }
}

/// <summary>
/// What a view is opened with (a match id, a user id, a query...).
/// </summary>
public class viewData
{
    public object data;

    public viewData(object data)
    {
        this.data = data;
    }
}
