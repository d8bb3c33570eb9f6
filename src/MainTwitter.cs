/*
 * Fills a scrollable NGUI grid with at most 20 search results and refetches them when the user
 * drags the list well past its bounds. OnEnable hooks the scroll view's drag-start and drag-finish
 * events. Drag start sets the dragging flag, and Update then raises showingLoader once the content
 * leaves the panel. Drag finish calls reloadTweets, which may call getTweets. getTweets clears the
 * old rows and starts the search, and ResultsCallBack builds the new rows and clears both flags.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using BestHTTP;


public class MainTwitter : MonoBehaviour
{
	public GameObject tweetGrid;
	public GameObject tweetGridPrefab;
	public GameObject tweetScrollView;
	public UILabel hashtaglabel;

	public string hashtag = "#";
	static public bool _promoActive;
	public bool promoActive;
	public string promoText;
	public string PromoCode;
	public string PromoURL;
	public string AdTarget;
	public string AdImage;
	public string AdTitle;
	public string AdText;

	public string BannerTitle;
	public string BannerText;

	public string BannerTarget;
	public string BannerImage;
	public string BannerButton;
	public string BannerTitleRu;
	public string BannerTextRu;
	public string BannerButtonRu;


	private UIScrollView mScrollView;
	private UIPanel tweetUIPanel;
	/// <summary>
	/// Blocks overlapping fetches: it is set before a search starts and cleared only in
	/// ResultsCallBack, so no new pull can reload until results arrive.
	/// </summary>
	private bool loadingTweets;
	private bool showingLoader;
	private bool dragging;
	private bool clickedad;



	private void OnEnable ()
	{
		this.mScrollView = this.tweetScrollView.GetComponent<UIScrollView> ();
		this.tweetUIPanel = NGUITools.FindInParents<UIPanel> (tweetScrollView);
		// OnDisable and OnDestroy remove the same handlers; removing a handler that is already
		// gone does nothing in C#, so the double removal is harmless.
		this.mScrollView.onDragFinished += new UIScrollView.OnDragNotification (this.reloadTweets);
		this.mScrollView.onDragStarted += new UIScrollView.OnDragNotification (this.OnDrag);

	}
		
	private void OnDisable ()
	{
		this.mScrollView.onDragFinished -= new UIScrollView.OnDragNotification (this.reloadTweets);
		this.mScrollView.onDragStarted -= new UIScrollView.OnDragNotification (this.OnDrag);
	}

	private void OnDestroy ()
	{
		this.mScrollView.onDragFinished -= new UIScrollView.OnDragNotification (this.reloadTweets);
		this.mScrollView.onDragStarted -= new UIScrollView.OnDragNotification (this.OnDrag);
	}

	private void OnDrag ()
	{
		this.dragging = true;
	}

	private void Update ()
	{
		if (dragging) {
			// A positive y offset means the panel would have to move the content back, so the list
			// has been pulled out of its clip area.
			Vector2 offset = this.tweetUIPanel.CalculateConstrainOffset (this.mScrollView.bounds.min, this.mScrollView.bounds.max);
			if (offset.y > 0 && !this.showingLoader) {
				this.showingLoader = true;
			}	
		}
	}

	public void reloadTweets()
	{
		this.dragging = false;

		if (!this.loadingTweets) {
			// Only a large pull reloads: an offset of 100 is ignored, while 300 passes the 250
			// threshold and starts a fetch.
			if (this.tweetUIPanel.CalculateConstrainOffset (this.mScrollView.bounds.min, this.mScrollView.bounds.max).y > 250f) {
				this.loadingTweets = true;
				this.getTweets ();
			}
		}
		
	}
	public void getTweets ()
	{
		// Inactive children are kept, so a hidden row in the grid survives every reload; Destroy
		// takes effect at the end of the frame.
		foreach (Transform child in tweetGrid.transform) {
			if (child.gameObject.activeSelf)
				GameObject.Destroy (child.gameObject);
		}
		// The search is asynchronous, and its results come back through ResultsCallBack.
		TwitterAPI.instance.SearchTwitter ("@example_official", ResultsCallBack);
		hashtaglabel.text = hashtag;
	}


	private void ResultsCallBack (List<TwitterData> tweetList)
	{
		int nCount;

		// Caps the rows at 20, so 35 results give 20 rows and 5 results give 5.
		if (tweetList.Count > 20) {
			nCount = 20;
		} else {
			nCount = tweetList.Count;
		}
		for (int i = 0; i < nCount; i++) {

			
			TwitterData data = tweetList [i];


			GameObject goChild = NGUITools.AddChild (tweetGrid, tweetGridPrefab);

			goChild.name = data.screenName;

			// Looks up child objects by the names "pic", "tweet" and "tweetname", so the prefab
			// must contain them.
			BedBugTools.loadImageOnUITextureAndResize (goChild.transform.Find ("pic").GetComponent<UITexture> (), data.profileImageUrl, 128, 128, null, 1f, true);

			goChild.transform.Find ("tweet").GetComponent<UILabel> ().text = data.tweetText;


			goChild.transform.Find ("tweetname").GetComponent<UILabel> ().text = data.screenName;

			NGUITools.SetActive (goChild, true);
			tweetGrid.GetComponent<UIGrid> ().Reposition ();
	}
	// A final reposition and a scroll reset show the new list from its start.
	tweetGrid.GetComponent<UIGrid> ().Reposition ();

	tweetScrollView.GetComponent<UIScrollView> ().ResetPosition ();

	showingLoader = false;
	loadingTweets = false;

	}

}

/// <summary>
/// Fields default to empty strings and zero, so ToString prints blanks rather than nulls for unset
/// values.
/// </summary>
public class TwitterData
{
	public long retweetCount = 0;
	public string tweetText = string.Empty;
	public string screenName = string.Empty;
	public string profileImageUrl = string.Empty;
	public string articleUrl = string.Empty;

	override public string ToString ()
	{
		return this.screenName + " posted: \"" + this.tweetText + "\" and retweeted " + this.retweetCount + " times. Profile image URL: " + this.profileImageUrl;
	}

}
/// <summary>
/// Holds the status, raw JSON payload and message of a service reply.
/// </summary>
class ServiceResponse {
	public string status;
	public LitJson.JsonData data;
	public string message;
}
