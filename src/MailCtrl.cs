/*
 * Loads the user's messages from the server when the view transitions in and builds one fading-in
 * row per message inside an NGUI table. A last-check time saved in PlayerPrefs decides which rows
 * get an unread dot. It is read on transition in and overwritten with the current UTC time after
 * each successful load, so a message counts as unread only until the next successful load. Rows
 * are destroyed on transition out. Deleting a message calls the server and then lays out the table
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

public class MailCtrl : View {

    public UITable grid;
    public GameObject messagePrefab;
    private List<Message> messages;

    public UIScrollView MailScrollview;

    /// <summary>
    /// UTC time of the previous successful load. A message created after it is shown with its
    /// unread dot.
    /// </summary>
    private DateTime last_mail_check;

    public GameObject noMailObg;

    private int mailCount = 0;

    public void onTransitionInStart(viewData _viewData = null)
    {
        hasLoaded = false;

        string utcDate = PlayerPrefs.GetString("last_mail_check");
        // With no saved value, the current time becomes the baseline, so no message created before
        // this moment is marked unread.
        if (!string.IsNullOrEmpty(utcDate))
        {
            last_mail_check = Convert.ToDateTime(utcDate).ToUniversalTime();
        }
        else {
            last_mail_check = DateTime.UtcNow;
        }

        Loader.Visible(true);
        // The request is asynchronous. OnGetMessagesCallback hides the loader and sets hasLoaded
        // whether the request succeeds or fails.
        BedbugRest.API.GetOneByID(Main.Settings.apis["users"], Main.AppUser._id +"/messages", OnGetMessagesCallback);
    }

    public void OnGetMessagesCallback(HTTPRequest req, HTTPResponse res)
    {
        // 304 is accepted as success alongside 200, so a cached response still builds the list.
        // A failure hides the loader and shows the server's reply text, if there is a reply.
        if (res == null || res.StatusCode != 200 && res.StatusCode != 304)
        {
            hasLoaded = true;
            Loader.Visible(false);
            if (res != null)
                MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5, 0);
            return;
        }

        BedbugRest.API.Log(res.DataAsText);
        messages = LitJson.JsonMapper.ToObject<List<Message>>(res.DataAsText);
        // Counts the rows built in this load so the empty-state object can be shown or hidden
        // afterwards.
        mailCount = 0;

        //Create message objects
        foreach (Message _message in messages) 
        {
            mailCount++;
            GameObject go = NGUITools.AddChild(grid.gameObject, messagePrefab);
            NGUITools.SetActive(go, true);
            // Asks the table to lay out its children on its next update, so each newly added row
            // gets placed.
            grid.repositionNow = true;

            go.name = _message._id;
            MessageCtrl ctrl = go.GetComponent<MessageCtrl>();
            ctrl.thisMessage = _message;
            if (I2.Loc.LocalizationManager.IsRight2Left)
            {
                ctrl.title.alignment = NGUIText.Alignment.Right;
                ctrl.text.alignment = NGUIText.Alignment.Right;
                ctrl.date.alignment = NGUIText.Alignment.Right;
            }
            else {
                ctrl.title.alignment = NGUIText.Alignment.Left;
                ctrl.text.alignment = NGUIText.Alignment.Left;
                ctrl.date.alignment = NGUIText.Alignment.Left;
            }

            if (_message.title != null)
                ctrl.title.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(_message.title));
            if (_message.msg != null)
            {
                ctrl.text.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(_message.msg), 40, true);
            }
            // A text over 70 characters fades in the expand button. A shorter text leaves the
            // button as the prefab has it.
            if (ctrl.text.text.Length > 70)
            {
                TweenAlpha.Begin(ctrl.expandBtn, 0.3f, 1f);
            }
            if (!string.IsNullOrEmpty(_message.link))
            {
            }
            else {
                ctrl.hideLink();
            }
            if (!string.IsNullOrEmpty(_message.img))
            {
                BedBugTools.loadImageOnUITextureAndResize(ctrl.imgHolder, _message.img, 128, 128, null, 1f, true);
            }
            // Welcome messages get no date text.
            if (!_message.welcome)
            {
                ctrl.date.text = _message.created.ToString("dd/MM/yyyy HH:mm");
            }
            // Example: if the last check was 10:00 UTC and the message was created at 10:05 UTC,
            // its dot shows at full alpha. At 09:55 the dot stays hidden.
            if (last_mail_check < _message.created.ToUniversalTime())
            {
                ctrl.unreadDot.alpha = 1;
            }

            else
            {
                ctrl.unreadDot.alpha = 0;
            }


            // Each row fades in after 0.3 seconds. delayOpen skips a row that was destroyed during
            // the wait.
            StartCoroutine(delayOpen(go));
        }
        hasLoaded = true;
        Loader.Visible(false);

        // Zero messages fade in the no-mail object. Otherwise it is faded out quickly.
        if (mailCount == 0)
        {
            TweenAlpha.Begin(noMailObg, 0.5f, 1f);
        }
        else
        {
            TweenAlpha.Begin(noMailObg, 0.1f, 0f);
        }

        // Fix initial position and reset ScrollView
        StartCoroutine(reposition());


        // Mark mail data
        PlayerPrefs.SetString("last_mail_check", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
    }


    private IEnumerator delayOpen(GameObject message)
    {
        yield return new WaitForSeconds(0.3f);
        // Unity's overloaded null check is true once the row has been destroyed, for example by
        // onTransitionOutStart.
        if (message != null)
        {
            TweenAlpha.Begin(message, 0.4f, 1);
        }
    }


    /// <summary>
    /// Fixes initial mails reposition problem.
    /// </summary>
    /// <returns>The reposition.</returns>
    private IEnumerator reposition()
    {
        // The short wait lets the newly added rows settle before the forced layout and the scroll
        // reset.
        yield return new WaitForSeconds(0.1f);
        grid.repositionNow = true;
        grid.Reposition();
        MailScrollview.ResetPosition();
    }

    public void removeMessageById(string id)
    {
        // The row object is not destroyed here. The callback logs the reply and re-lays the table
        // whatever the response status.
        BedbugRest.API.Delete(Main.Settings.apis["users"] + "/" + Main.AppUser._id + "/messages/" + id, delegate (HTTPRequest req, HTTPResponse res) {

            if (res != null)
                Debug.Log(res.DataAsText);
            StartCoroutine(reposition());
        });
    }


    public void onTransitionOutStart()
    {

        //Destroy message objects.
        foreach (Transform child in grid.GetChildList())
        {
            // Inactive children are left in the grid.
            if (child.gameObject.activeSelf)
                NGUITools.Destroy(child.gameObject);
        }
    }

}
