/// <summary>
/// The "news" view: opens the news panel with the query it is opened with, and closes it on leaving.
/// </summary>
public class NewsView : View
{
    public override void onTransitionInStart(viewData _viewData = null)
    {
        NewsController.LoadNews((publicationQuerry)_viewData.data);
    }

    public override void onTransitionOutStart()
    {
        FindObjectOfType<NewsController>().Hide();
    }
}
