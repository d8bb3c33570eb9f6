/*
 * Opens the URL under the click point of a label in a newly instantiated web view, or runs the
 * configured click action when no link was hit. The web view is shown with its toolbar, and its
 * load-complete and close events are subscribed. Closing the tracked view removes both handlers
 * and clears the reference.
 */
using UnityEngine;
using UnityEngine.Events;

public class openlnkInText : MonoBehaviour
{
    public UILabel theLinkLabel;

    private UniWebView _webView;
    public GameObject UniWebPrefab;

    public UnityEvent OnClickAction;
    public bool hijackAction = true;


    void OnClick()
    {
        // Url links will be found here
        string urlString = theLinkLabel.GetUrlAtPosition(UICamera.lastWorldPosition);

        if (!string.IsNullOrEmpty(urlString))
        {
            Debug.Log(urlString);

            _webView = Instantiate(UniWebPrefab).GetComponent<UniWebView>();

            _webView.backButtonEnable = true;

            _webView.OnWebViewShouldClose += OnWebViewShouldClose;
            _webView.OnLoadComplete += OnLoadComplete;

            _webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);

            _webView.ShowToolBar(true);
            _webView.url = urlString;
            _webView.Load();

            // When hijackAction is true, a link click only opens the web view; otherwise the click
            // action runs as well.
            if (hijackAction == false)
            {
                if (OnClickAction != null)
                    OnClickAction.Invoke();
            }
        }
        else
        {
            if (OnClickAction != null)
                OnClickAction.Invoke();
        }
    }

    private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (success)
        {
            Debug.Log("WEB VIEW LAODED!");
            webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }
        else
        {
            Debug.LogError("Something wrong in web view loading: " + errorMessage);
        }
    }

    private bool OnWebViewShouldClose(UniWebView webView)
    {
        // Only the view this component opened is allowed to close; any other view gets false.
        if (webView == _webView)
        {
            _webView.OnLoadComplete -= OnLoadComplete;
            _webView.OnWebViewShouldClose -= OnWebViewShouldClose;
            _webView = null;
            return true;
        }
        return false;
    }
}
