/*
 * A mail-list row that expands or collapses its body text, shows or hides a link button and a
 * trash button, deletes its message after a confirmation, and opens the message link in an in-app
 * web view. Layout changes are followed by laying out the shared mail table again and resetting
 * the scroll view; the trash changes do this after a 0.1 second delay through delayRepo. linkClick
 * creates a web view from a prefab and attaches the close and load handlers, and
 * OnWebViewShouldClose detaches them and clears _webView.
 */
using UnityEngine;
using System.Collections;

using DG.Tweening;
using I2.Loc;

/// <summary>
/// Represents a mail message widget in the mail list.
/// </summary>
public class MessageCtrl : MonoBehaviour
{

    public UILabel title;
    public UILabel text;
    public UILabel date;
    public UISprite unreadDot;
    public GameObject expandBtn;
    public GameObject linkBtn;
    public UILabel linkText;
    public UITexture imgHolder;
    public UITable mailTable;
    public UIScrollView mailScroll;

    public UIWidget articleLinkWidget;

    public Message thisMessage;

    public GameObject trashWidget;
    bool trashOpen = false;

    private UniWebView _webView;
    public GameObject UniWebPrefab;


    public void expandMessage()
    {

        // Clamped text is the collapsed state, so switching to ResizeHeight lets the label grow to
        // fit the whole body, and the other branch collapses it back to a fixed 45 pixels.
        if (text.overflowMethod == UILabel.Overflow.ClampContent)
        {
            text.overflowMethod = UILabel.Overflow.ResizeHeight;
        }
        else
        {
            text.overflowMethod = UILabel.Overflow.ClampContent;
            text.height = 45;
        }

        // repositionNow makes the table lay out its rows again, so the changed height moves the
        // rows below this one.
        mailTable.repositionNow = true;
        // The expand button fades out over 0.1 seconds whether the text was expanded or collapsed.
        TweenAlpha.Begin(expandBtn, 0.1f, 0);
    }

    public void remove()
    {

        // Only the "Btn1" answer deletes; any other option leaves the message in place.
        ConfirmationModalController.Confirm(LocalizationManager.GetTermTranslation("_mailDelete"), string.Empty, null, null, (option) =>
        {
            switch (option)
            {
                case "Btn1":
                    // The message is removed by id through the MailCtrl found among the parents,
                    // then this row is deactivated rather than destroyed.
                    NGUITools.FindInParents<MailCtrl>(gameObject).removeMessageById(thisMessage._id);
                    this.gameObject.SetActive(false);
                    break;
            }
        });
    }

    public void showLink()
    {
        if (!string.IsNullOrEmpty(linkText.text))
        {
            // The link row gets 25 pixels of bottom room and takes taps again only when there is
            // link text; hideLink sets it back to 10.
            articleLinkWidget.bottomAnchor.absolute = -25;
            TweenAlpha.Begin(linkBtn, 0.3f, 1f);
            linkBtn.GetComponent<Collider>().enabled = true;
        }
    }

    public void hideLink()
    {
        articleLinkWidget.bottomAnchor.absolute = -10;

        // A zero duration hides the button at once, and its collider is turned off so the hidden
        // button takes no taps.
        TweenAlpha.Begin(linkBtn, 0, 0);
        linkBtn.GetComponent<Collider>().enabled = false;
    }

    IEnumerator resetDelay()
    {
        yield return new WaitForSeconds(0.1f);
        mailScroll.ResetPosition();
    }

    public void toggleTrash()
    {
        print(trashOpen);
        // trashOpen is flipped only after the show or hide call, so each tap alternates between
        // the two states.
        if (trashOpen)
        {
            hideTrash();
            trashOpen = false;
        }
        else
        {
            showTrash();
            trashOpen = true;
        }
    }

    public void showTrash()
    {

        TweenAlpha.Begin(trashWidget, 0.5f, 1f);
        // Width 50 reveals the trash button and hideTrash shrinks it to 2, which changes the row's
        // layout.
        trashWidget.GetComponent<UIWidget>().width = 50;
        StartCoroutine(delayRepo(0.1f));
    }

    public void hideTrash()
    {
        TweenAlpha.Begin(trashWidget, 0.1f, 0);
        trashWidget.GetComponent<UIWidget>().width = 2;
        StartCoroutine(delayRepo(0.1f));
    }

    /// <summary>
    /// Waits the given time so the width change has applied, then lays out the table and resets the
    /// scroll view.
    /// </summary>
    IEnumerator delayRepo(float time)
    {
        yield return new WaitForSeconds(time);
        print("Repositioning!");
        mailTable.Reposition();
        mailScroll.ResetPosition();
    }


    bool OnWebViewShouldClose(UniWebView webView)
    {
        // Only the view opened by this row is closed; removing the handlers and clearing the
        // reference stops later events from reaching this row, and any other view gets false.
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
            webView.Show(false, UniWebViewTransitionEdge.None, 0.4f);
        }
        else
        {
            Debug.LogError("Something wrong in web view loading: " + errorMessage);
        }
    }

    public void linkClick()
    {
        // Each click creates a new web view and replaces _webView, and the handlers are attached
        // before Load so the result reaches OnLoadComplete.
        GameObject webViewGameObject = Instantiate(UniWebPrefab);


        _webView = webViewGameObject.GetComponent<UniWebView>();
        _webView.backButtonEnable = true;

        _webView.ShowToolBar(true);
        _webView.OnWebViewShouldClose += OnWebViewShouldClose;
        _webView.OnLoadComplete += OnLoadComplete;
        _webView.Show(false, UniWebViewTransitionEdge.None, 0.4f);
        _webView.url = thisMessage.link;
        _webView.Load();
    }



}
