using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BestHTTP;
using LitJson;

/// <summary>
/// Screen controller for news. LoadNews is static and reaches the instance that last ran Awake, so
/// one must exist in the scene first.
/// </summary>
public class NewsController : MonoBehaviour {

    public UIGrid Grid;
    public GameObject newsItem;
    public UIScrollView ScrollView;
    private static NewsController instance;

    public UIPanel panel;

    List<Publication> Publications = new List<Publication>();

    public void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Old items are cleared before the request so they never mix with new results. The loader
    /// stays up until the callback hides it.
    /// </summary>
    public static void LoadNews(publicationQuerry query)
    {
        Loader.Visible(true);
        NGUITools.DestroyChildren(instance.Grid.transform);
        instance.ScrollView.ResetPosition();
        instance.Grid.Reposition();
        BedbugRest.API.PostOne(Main.Settings.apis["data"] + "/articles/search", query, instance.GetNewsCallback);
    }

    public void GetNewsCallback(HTTPRequest req, HTTPResponse res)
    {
        Debug.Log(res != null ? res.DataAsText : null);

        // On failure the loader is hidden and the server's reply text, if any, is shown as the
        // message.
        if (res == null || !res.IsSuccess)
        {
            Loader.Visible(false);
            if (res != null)
                MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5.0f);
            return;
        }
        
        // Replaces the whole list. Publication fields must match the JSON names for LitJson to
        // fill them.
        Publications = JsonMapper.ToObject<List<Publication>>(res.DataAsText);

        // Order descending Default sorting
        Publications = Publications.OrderByDescending(x => x.publishDate).ToList();

        // An empty result hides the loader and shows the localized no-news message.
        if (Publications != null && Publications.Count > 0)
            PopulateNews();
        else
        {
            Loader.Visible(false);
            MessagePanel.Instance.animMessage(LocalizationManager.GetTermTranslation("_no_news_available"), string.Empty, "evmevik-Logo", 5.0f);
        }
    }

    public void PopulateNews()
    {
        foreach(Publication _publication in Publications)
        {
            // Falls back to "en" when the article has no title in the current language, and to its
            // first title when it has no "en" one either.
            string lang = getUsedLang(_publication);

            GameObject go = NGUITools.AddChild(Grid.gameObject, newsItem);
            go.name = _publication._id;
            NewsItemCtrl ctrl = go.GetComponent<NewsItemCtrl>();
            // Title cleaning turns tags and entities into spaces and then trims, e.g.
            // "Win<br>Cup&amp;" becomes "Win Cup".
            ctrl.publicationData = _publication;

            // Trim html, strip html sytax. character pairs like <br>
            string titleString = Regex.Replace(_publication.publication.title[lang], @"<(.|\n)*?>|&#?[a-zA-Z0-9]*?;", " ").Trim();


            // For Arabic script we need to reverse the Characters of he title
            if (lang == "ar")
            {
                // Only Arabic titles get the RTL fix. Other non-English titles keep their order
                // but are still right-aligned below.
                ctrl.title.text = LocalizationManager.FixRTL_IfNeeded(titleString, 55, useArabicFont: true);
            }
            else
                ctrl.title.text = titleString;

            // Day first with zero padding, so day 5 of month 3 prints as "05/03/" and then the
            // year.
            ctrl.date.text = _publication.publishDate.ToString("dd/MM/yyyy");
            // Only the URL is stored here; the item loads the photo once it is visible.
            ctrl.photoURL = _publication.photo;

            NGUITools.SetActive(go, true);

            // Ugly code to reverse RTL the Labels
            if (lang == "en")
            {
                // Only English aligns left; every other language aligns right.
                ctrl.title.alignment = NGUIText.Alignment.Left;
                ctrl.date.alignment = NGUIText.Alignment.Left;
            }
            else
            {                
                ctrl.title.alignment = NGUIText.Alignment.Right;
                ctrl.date.alignment = NGUIText.Alignment.Right;
            }

            // Asks the grid to lay out on its next update, so one pass covers all added items.
            Grid.repositionNow = true;
        }

        Loader.Visible(false);
        Show();
        // Android back now calls Hide on this instance, and Hide clears it again.
        Main.registeredAndroidBackMethod = new EventDelegate(NewsController.instance, "Hide");

        // Reset after filling so the view starts at the top of the new content.
        ScrollView.ResetPosition();
    }

    private string getUsedLang(Publication _publication)
    {
        string lang;

        if (_publication.publication.title.ContainsKey(LocalizationManager.CurrentLanguageCode))
            lang = LocalizationManager.CurrentLanguageCode;
        else if (_publication.publication.title.ContainsKey("en"))
            lang = "en";
        else
            lang = _publication.publication.title.Keys.First();

        return lang;
    }

    public void Show()
    {
        TweenAlpha.Begin(panel.gameObject, 1.0f, 1.0f);
    }

    public void Hide()
    {
        Main.registeredAndroidBackMethod = null;
        TweenAlpha.Begin(panel.gameObject, 0.3f, 0.0f);
    }
    
}
