/// <summary>An overlay opened over a view, kept in the history so that going back closes it first.</summary>
public class historyOverlayItem
{
    public string viewName;
    public string overlayName;
}
