// Stands in for UniWebView: a web view that loads its address through BestHTTP, reports the outcome, and shows, hides and closes.
using System;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public delegate void LoadCompleteDelegate (UniWebView webView, bool success, string errorMessage);
	public delegate bool WebViewShouldCloseDelegate (UniWebView webView);

	public event LoadCompleteDelegate OnLoadComplete;
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	public string url;
	/// <summary>Whether the device's back key closes the view.</summary>
	public bool backButtonEnable = true;

	[NonSerialized] bool mShown, mToolBar;
	[NonSerialized] string mStatus;
	[NonSerialized] string mPage;

	public void Load () { Load(url); }

	/// <summary>Fetches the page; OnLoadComplete tells whether it came (a failed or missing answer is a failure).</summary>
	public void Load (string aUrl)
	{
		url = aUrl;
		Uri uri;
		if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
		{
			Finish(false, "Invalid url: " + url);
			return;
		}
		mStatus = "loading";
		new BestHTTP.HTTPRequest(uri, (req, res) =>
		{
			if (this == null) return;
			bool ok = res != null && res.IsSuccess;
			mPage = ok ? res.DataAsText : null;
			Finish(ok, ok ? null : res == null ? "No answer from " + url : res.StatusCode + " " + res.Message);
		}).Send();
	}

	void Finish (bool success, string error)
	{
		mStatus = success ? "loaded" : "failed";
		if (OnLoadComplete != null) OnLoadComplete(this, success, error);
	}

	public void Show (bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		mShown = true;
		if (finishAction != null) finishAction();
	}

	public void Hide (bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		mShown = false;
		if (finishAction != null) finishAction();
	}

	public void ShowToolBar (bool animate = false) { mToolBar = true; }

	/// <summary>Forgets the pages loaded so far.</summary>
	public void CleanCache () { mPage = null; }

	/// <summary>Asks the handlers whether to close (none: yes); closing hides and destroys the view.</summary>
	void RequestClose ()
	{
		if (OnWebViewShouldClose != null && !OnWebViewShouldClose(this)) return;
		Hide();
		Destroy(gameObject);
	}

	/// <summary>The back key while shown.</summary>
	void Update ()
	{
		if (mShown && backButtonEnable && Input.GetKeyDown(KeyCode.Escape)) RequestClose();
	}

	/// <summary>A tap on the toolbar's Done button.</summary>
	void OnClick ()
	{
		if (mShown && mToolBar) RequestClose();
	}

	public override string ScreenText ()
	{
		string title = null;
		if (mPage != null)
		{
			int a = mPage.IndexOf("<title>", StringComparison.OrdinalIgnoreCase), b = mPage.IndexOf("</title>", StringComparison.OrdinalIgnoreCase);
			if (a >= 0 && b > a) title = mPage.Substring(a + 7, b - a - 7).Trim();
		}
		return "web " + (url ?? "-") + " " + (mStatus ?? "not loaded") + (mShown ? " shown" : " hidden") + (mToolBar ? " toolbar" : "") + (title != null ? " \"" + title + "\"" : "");
	}
}
