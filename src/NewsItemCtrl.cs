/*
 * Drives one news list entry. It loads the entry's photo only once the entry is visible in its
 * panel, checked when the scroll view stops and once shortly after start. Clicking opens the
 * article in a web view. The scroll event is subscribed in Start and removed on disable or
 * destroy, and the web view's callbacks are detached when that view asks to close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using BestHTTP;

public class NewsItemCtrl : MonoBehaviour {

    public Publication publicationData;
    public UILabel title;
    public string photoURL;
    public UITexture photoTexture;
    public UILabel date;
    public GameObject Loader;
    public UIScrollView List;
    public UIPanel Panel;

    public UITweener[] ImageTweens;
    /// <summary>
    /// Set only by imageLoaded; until then, each visibility check may start another load.
    /// </summary>
    private bool imgLoaded;

    private UniWebView _webView;
    public GameObject UniWebPrefab;

    private void Start()
    {
        List.onStoppedMoving += CheckVisible;

        // Crutch to force the first rect of list items to load immediately
        StartCoroutine(CheckVisibleInOne());
    }

    private void OnDisable()
    {
        List.onStoppedMoving -= CheckVisible;
    }

    private void OnDestroy()
    {
        List.onStoppedMoving -= CheckVisible;
    }   

    public void CheckVisible()
    {
        if (!imgLoaded)
        {
            // Visibility is tested on the title label; the texture is hidden while loading, and
            // the request asks for twice the texture's current size.
            if (Panel.IsVisible(title) && !string.IsNullOrEmpty(photoURL))
            {
                photoTexture.gameObject.SetActive(false);
                BedBugTools.loadImageOnUITextureAndResize(photoTexture, photoURL, photoTexture.width * 2, photoTexture.height * 2, imageLoaded);
            }
        }
    }

    public IEnumerator CheckVisibleInOne()
    {
        // One check 0.3 seconds after start lets entries that are visible before any scrolling
        // still load.
        yield return new WaitForSeconds(0.3f);
        CheckVisible();
    }

    void imageLoaded(UITexture texture)
    {
        foreach(UITweener tween in ImageTweens)
        {
            if (tween != null)
                tween.PlayForward();
        }

        if (photoTexture != null)
            photoTexture.gameObject.SetActive(true);

        imgLoaded = true;
        if (this.Loader != null)
            this.Loader.SetActive(false);
    }

    public void OpenArticle()
    {
    }

    bool OnWebViewShouldClose(UniWebView webView)
    {
        // Only the web view this item created is released; returning true lets it close, while any
        // other view is refused.
        if (webView == _webView)
        {
            _webView.OnLoadComplete -= OnLoadComplete;
            _webView.OnWebViewShouldClose -= OnWebViewShouldClose;
            _webView = null;
            return true;
        }
        return false;
    }

    void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        
        if (success)
        {
            Debug.Log("WEB VIEW LAODED!");
            // The view is shown again once the page has finished loading.
            webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }
        else
        {
            Debug.LogError("Something wrong in web view loading: " + errorMessage);
        }

        
    }

    public void newsItemClick()
    {
        // The address is the data API base plus the article ID and the current language code, e.g.
        // base/articles/42/render/ar.
        string url = Main.Settings.apis["data"] + "/articles/" + publicationData._id + "/render/" + I2.Loc.LocalizationManager.CurrentLanguageCode;

        _webView = GameObject.Instantiate(UniWebPrefab).GetComponent<UniWebView>(); ;
        _webView.backButtonEnable = true;
        _webView.OnWebViewShouldClose += OnWebViewShouldClose;
        _webView.OnLoadComplete += OnLoadComplete;
        _webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
        _webView.ShowToolBar(true);
        _webView.url = url;
        _webView.CleanCache();
        _webView.Load();

        return;
    }

    void OnApplicationPause(bool inBackground)
    {
        // Hides the open web view when the app goes to the background.
        if (inBackground && _webView != null)
        {
            _webView.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
        }
    }
}
