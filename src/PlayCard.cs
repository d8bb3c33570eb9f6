/*
 * Holds the data for one game card and shows it on an NGUI card with a text label and an icon
 * sprite. Start finds the "CardText" and "CardIcon" children and the collider. The refresh methods
 * depend on those references, except refreshFast, which finds the children itself when needed.
 * refreshCard, refreshFull and refreshFast fill the display from a plain title, another card, or
 * the card's own "en" title. emptyCard turns off input and shows the empty overlay, and
 * refreshCard or refreshFull turn input back on. Server timestamps are kept as strings and parsed
 * only when asked for.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BestHTTP;
using I2.Loc;
using LitJson;

public class PlayCard : MonoBehaviour {
	public int int_id;
	public string _id;
	public string id;
	public string userid;
    public string gamecardTemplateId;
    public string gamecardDefenitionId;
    public string primaryStatistic;
    public Dictionary<string,string> title;
    public Dictionary<string,string> text;
    public Dictionary<string,string> image;
    public string cardType;
    public int status;         // Statuses 0 – index card, is ready to be used in a game, 1 – run for client, visible for all clients, 2 – running, 3 - done (success or fail)
    public int segment;
    public int minute;
    public int startPoints;
    public string optionId;
    public int endPoints;
    public int activationLatency;
    public string activationTime;
    public string terminationTime;
    public string creationTime;
    public string pauseTime;
    public string resumeTime;
    public string specialCreationTime;
    public string specialActivationTime;
    public string wonTime;
    public int pointsAwarded;
    public int duration;
    public bool isDoublePoints;
    public bool isDoubleTime;
    public bool isDoublePointsActivating;
    public bool isDoubleTimeActivating;
    public string Icon;
    public bool newCard;
    public GameObject newCardTag;
    public Specials specials;
    public GameObject emptyCardObj;
    public UILabel textLabel;
    public UISprite iconSprite;
    public PlayCard cardCloseLeft;
    public PlayCard cardLeft;
    public PlayCard cardCloseRight;
    public PlayCard cardRight;
    public PlayCard cardExtraRight;
    /// <summary>
    /// Four option slots are allocated up front, so options.Length is 4 until the array is
    /// replaced.
    /// </summary>
    public Option[] options = new Option[4]; 
    public string guruAction = string.Empty;
	private Collider cardCollider;

    public PlayCard()
    {

    }
    

    /// <summary>
    /// Sets only the id, number, title, text and icon. Every other field keeps its default value.
    /// </summary>
    public PlayCard(string _id, int int_id, Dictionary<string, string> text, Dictionary<string, string> title, string icon)
    {
        this._id = _id;
		this.int_id = int_id;
        this.title = title;
        this.text = text;
        Icon = icon;
    }
    
    /// <summary>
    /// Builds a placeholder card with the _id "locked" and English-only title and text. Code that
    /// reads this card's title in another language falls back to "en" through getUsedLang.
    /// </summary>
    public PlayCard(int int_id)
    {
        _id = "locked";
        this.int_id = int_id;
        Dictionary<string, string> titles = new Dictionary<string, string>();
        titles.Add("en", "Locked");
        title = titles;
        Dictionary<string, string> text = new Dictionary<string, string>();
        text.Add("en", "No Card!");
        this.text = text;
        Icon = "Fill 3";

    }

  
    // Use this for initialization
    void Start () {
        // These children must exist under the card, or GetComponent is called on null and Start
        // stops before cardCollider is set.
        textLabel = transform.Find("CardText").GetComponent<UILabel>();
        iconSprite = transform.Find("CardIcon").GetComponent<UISprite>();
	    textLabel.text = string.Empty;
	    iconSprite.spriteName = Icon;

        // Sizing the sprite with a free aspect ratio and MakePixelPerfect gives it its native
        // proportions. The ratio is then locked to the height, so height 30 sets the scale and the
        // width follows.
        iconSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        iconSprite.MakePixelPerfect();
        iconSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        iconSprite.height = 30;
		
		cardCollider = GetComponent<Collider>();
    }


    /// <summary>
    /// The title is shown exactly as passed in, with no language lookup. It needs Start to have
    /// run, because textLabel and cardCollider must be set.
    /// </summary>
    public void refreshCard(string Icon, string title, Dictionary<string,string> text = null, bool newCard = false)
    {
        textLabel.text = title;
        iconSprite.spriteName = Icon;

        iconSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        iconSprite.MakePixelPerfect();
        iconSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        // Here the width is set to 37, while the other refresh paths set the height to 30.
        iconSprite.width = 37;
		this.text = text;
        // The tag is switched off explicitly when the card is not new, so a reused card does not
        // keep the tag from its last content.
        if (newCard) {
			print("New Card :" + title);
            NGUITools.SetActive(newCardTag, true);
        }else {
            NGUITools.SetActive(newCardTag, false);
		}

        cardCollider.enabled = true;

		if(emptyCardObj != null) NGUITools.SetActive(emptyCardObj, false);
    }

    /// <summary>
    /// Copies the other card's fields into this one, then draws the title in the current language,
    /// or in "en" if that language is missing.
    /// </summary>
    public void refreshFull(PlayCard playCard)
    {
        _id = playCard.id;
        int_id = playCard.int_id;
        title = playCard.title;
        text = playCard.text;
        Icon = playCard.Icon;
        newCard = playCard.newCard;

        // The title must contain either the current language code or "en", or the dictionary
        // indexer throws.
        textLabel.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(title[getUsedLang(title)]); // title
        iconSprite.spriteName = Icon;

        iconSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        iconSprite.MakePixelPerfect();
        iconSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        iconSprite.height = 30;

		cardCollider.enabled = true;

        if (emptyCardObj != null) NGUITools.SetActive(emptyCardObj, false);

        if (playCard.newCard) {
            NGUITools.SetActive(newCardTag, true);
        } else {
            NGUITools.SetActive(newCardTag, false);
		}
    }

    /// <summary>
    /// Redraws only the title and icon. If textLabel is still null, it looks up the child widgets
    /// itself, so it can run before Start. It always uses the "en" title and leaves the collider
    /// and tags as they are.
    /// </summary>
    public void refreshFast()
    {
		if( textLabel == null){ 
			textLabel = transform.Find("CardText").GetComponent<UILabel>();
        	iconSprite = transform.Find("CardIcon").GetComponent<UISprite>();
		}
        textLabel.text = title["en"]; // title
        iconSprite.spriteName = Icon;
        
        iconSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        iconSprite.MakePixelPerfect();
        iconSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        iconSprite.height = 30;
    }
    /// <summary>
    /// Turns off the collider so the empty slot ignores input, and shows the optional empty
    /// overlay.
    /// </summary>
    public void emptyCard()
    {
        cardCollider.enabled = false;
        if (emptyCardObj != null) NGUITools.SetActive(emptyCardObj, true);
    }



    #region Helpers

    public class Option
    {
        public string optionId;
        public int startPoints;
        public int endPoints;       
        public double pointsPerMinute;
        public int remaining;
        public Dictionary<string,string> text;
    }

    public class Specials    // Used for Double Points and Double time cards
    {
        public Special DoubleTime;
        public Special DoublePoints;
    }

    public class Special
    {
        public string creationTime;
        public string activationTime;
        public int activationLatency;
        public string _id;
        public int status;
    }


    #endregion

    #region Utilities

	/// <summary>
	/// Returns null for a null or empty string. Otherwise the text is parsed with DateTime.Parse,
	/// which throws on a malformed value.
	/// </summary>
	public DateTime? GetActivationTime()
	{
		return string.IsNullOrEmpty(activationTime) ? (DateTime?)null : DateTime.Parse(activationTime);
	}

	public string GetActivationTimeAsText()
	{
		DateTime? aTime = GetActivationTime();
		// With no activation time, it returns the long time string of today's date at midnight.
		// Otherwise it converts the parsed time to local time and formats it as 24-hour HH:mm:ss.
		return (aTime == null) ? (DateTime.Now.Date.ToLongTimeString()) : (aTime.Value.ToLocalTime().ToString("HH:mm:ss"));
	}

    /// <summary>
    /// Returns the current I2 language code if the dictionary has an entry for it, and "en"
    /// otherwise. It does not check that "en" is present.
    /// </summary>
    string getUsedLang(Dictionary<string, string> dictionary)
    {
        string usedLang;

        if (dictionary.ContainsKey(I2.Loc.LocalizationManager.CurrentLanguageCode))
        {
            usedLang = I2.Loc.LocalizationManager.CurrentLanguageCode;
        }else
        {
            usedLang = "en";
        }

        return usedLang;
    }

    #endregion
}
