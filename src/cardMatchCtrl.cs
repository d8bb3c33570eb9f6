using System;
using System.Collections;
using UnityEngine;
using BestHTTP;
using LitJson;

/// <summary>
/// A played card in the match timeline (or in the played cards list). It shows the card's title,
/// the chosen option and its points, counts down to the card's activation and then to the end of
/// its window, shows the result once the card is finalized, and offers the Double Points and
/// Double Time specials (its two buttons) on the user's own card while the card runs and specials
/// are left (MatchCtrl.specials).
/// Card status: 0 preset waiting, 1 played (activating or running), 2 finished, 3 paused.
/// </summary>
public class cardMatchCtrl : MonoBehaviour
{
    [NonSerialized]
    public PlayCard card;
    public string _id;
    public int option_selected;
    public string home_logo;
    public string away_logo;

    public UILabel timestamp;
    public UILabel titleLabel;
    public UILabel optionLabel;
    public UILabel pointsLabel;
    public UILabel timerLabel;
    public UILabel statusLabel;
    public UITexture teamLogo;

    [Space(10)]
    public GameObject doublePointsBtn;
    public GameObject doubleTimeBtn;
    public UILabel doublePointsLabel;

    // seconds left until the card activates, and then until its window ends
    int activationLeft;
    int windowLeft;
    // seconds left until a played Double Points activates
    int doublePointsLeft;
    bool sendingSpecial;

    // A status word: its translation, else the English word after "_card_".
    static string Term(string term)
    {
        string text = I2.Loc.LocalizationManager.GetTermTranslation(term, true);
        return string.IsNullOrEmpty(text) ? char.ToUpper(term[6]) + term.Substring(7) : text;
    }

    public void Init()
    {
        if (card == null)
            return;

        _id = !string.IsNullOrEmpty(card.id) ? card.id : card._id;
        EventDelegate.Set(doublePointsBtn.GetComponent<UIButton>().onClick, playDoublePoints);
        EventDelegate.Set(doubleTimeBtn.GetComponent<UIButton>().onClick, playDoubleTime);
        if (!string.IsNullOrEmpty(card.optionId))
            int.TryParse(card.optionId, out option_selected);

        titleLabel.text = card.title != null ? I2.Loc.LocalizationManager.FixRTL_IfNeeded(card.title.GetStringByLocPrefs()) : string.Empty;
        optionLabel.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(OptionText(), 0, true);
        pointsLabel.text = card.startPoints + "pts";

        string logo = TeamLogo();
        if (!string.IsNullOrEmpty(logo))
            BedBugTools.loadImageOnUITextureAndResize(teamLogo, logo, 64, 64);

        CancelInvoke("CountDown");
        cancelDoublePointsCounter();

        switch (card.status)
        {
            case 0:
                statusLabel.text = Term("_card_waiting");
                timerLabel.text = string.Empty;
                break;
            case 2:
                FinalizeCard(card.pointsAwarded);
                return;
            case 3:
                statusLabel.text = Term("_card_paused");
                timerLabel.text = string.Empty;
                break;
            default:
                StartCountDown();
                break;
        }

        if (card.specials != null && card.specials.DoublePoints != null && card.specials.DoublePoints.status == 1)
            StartDoublePointsCounter();

        UpdateSpecials();
    }

    // Option text of the chosen option, team placeholders replaced by the team names
    string OptionText()
    {
        string text = null;
        if (card.options != null)
        {
            foreach (PlayCard.Option option in card.options)
            {
                if (option != null && option.optionId == card.optionId && option.text != null)
                    text = option.text.GetStringByLocPrefs();
            }
        }
        if (text == null && card.text != null)
            text = card.text.GetStringByLocPrefs();
        if (text == null)
            return string.Empty;
        return text.Replace("[[home_team_name]]", MatchCtrl.stReturnName("[[home_team_name]]"))
                   .Replace("[[away_team_name]]", MatchCtrl.stReturnName("[[away_team_name]]"));
    }

    string TeamLogo()
    {
        string raw = null;
        if (card.options != null)
            foreach (PlayCard.Option option in card.options)
                if (option != null && option.optionId == card.optionId && option.text != null)
                    raw = option.text.GetStringByLocPrefs();
        if (raw == null)
            return null;
        if (raw.Contains("[[home_team_name]]"))
            return home_logo;
        if (raw.Contains("[[away_team_name]]"))
            return away_logo;
        return null;
    }

    void StartCountDown()
    {
        DateTime now = DateTime.UtcNow;
        DateTime? activation = card.GetActivationTime();
        activationLeft = activation == null ? 0 : Math.Max(0, (int)Math.Ceiling((activation.Value.ToUniversalTime() - now).TotalSeconds));

        // The window ends at the termination time, or the card's duration (minutes) after activation.
        DateTime? end = null;
        if (!string.IsNullOrEmpty(card.terminationTime))
            end = DateTime.Parse(card.terminationTime).ToUniversalTime();
        else if (card.cardType != "Overall" && card.duration > 0 && activation != null)
            end = activation.Value.ToUniversalTime().AddMinutes(card.duration);
        windowLeft = end == null ? 0 : Math.Max(0, (int)Math.Ceiling((end.Value - now).TotalSeconds) - activationLeft);

        ShowTimer();
        if (activationLeft > 0 || windowLeft > 0)
            InvokeRepeating("CountDown", 1f, 1f);
    }

    void CountDown()
    {
        if (activationLeft > 0)
            activationLeft--;
        else if (windowLeft > 0)
            windowLeft--;

        ShowTimer();
        if (activationLeft == 0 && windowLeft == 0)
            CancelInvoke("CountDown");
    }

    void ShowTimer()
    {
        if (activationLeft > 0)
        {
            statusLabel.text = Term("_card_activating");
            timerLabel.text = activationLeft + "s";
        }
        else if (windowLeft > 0)
        {
            statusLabel.text = Term("_card_active");
            timerLabel.text = (windowLeft / 60) + ":" + (windowLeft % 60).ToString("00");
        }
        else
        {
            statusLabel.text = Term("_card_active");
            timerLabel.text = string.Empty;
        }
        UpdateSpecials();
    }

    /// <summary>
    /// Stops the countdowns (the match clock stopped): the card waits until it is resumed.
    /// </summary>
    public void cancelTimer()
    {
        CancelInvoke("CountDown");
        cancelDoublePointsCounter();
        if (card != null && card.status == 1)
        {
            statusLabel.text = Term("_card_paused");
            timerLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// The card is over: won with the points given, or lost with none.
    /// </summary>
    public void FinalizeCard(int points)
    {
        CancelInvoke("CountDown");
        cancelDoublePointsCounter();
        if (card != null)
        {
            card.status = 2;
            card.pointsAwarded = points;
        }
        activationLeft = windowLeft = 0;
        timerLabel.text = string.Empty;
        if (points > 0)
        {
            statusLabel.text = Term("_card_won");
            pointsLabel.text = "+" + points + "pts";
        }
        else
        {
            statusLabel.text = Term("_card_lost");
            pointsLabel.text = "0pts";
        }
        UpdateSpecials();
    }

    void StartDoublePointsCounter()
    {
        PlayCard.Special dp = card.specials.DoublePoints;
        DateTime now = DateTime.UtcNow;
        DateTime created = string.IsNullOrEmpty(dp.creationTime) ? now : DateTime.Parse(dp.creationTime).ToUniversalTime();
        DateTime activates = string.IsNullOrEmpty(dp.activationTime) ? created.AddSeconds(dp.activationLatency) : DateTime.Parse(dp.activationTime).ToUniversalTime();
        doublePointsLeft = Math.Max(0, (int)Math.Ceiling((activates - now).TotalSeconds));
        doublePointsLabel.text = doublePointsLeft + "s";
        if (doublePointsLeft == 0)
            DoublePointsActivated();
        else
            InvokeRepeating("DoublePointsCount", 1f, 1f);
    }

    void DoublePointsCount()
    {
        doublePointsLeft--;
        doublePointsLabel.text = doublePointsLeft + "s";
        if (doublePointsLeft <= 0)
        {
            CancelInvoke("DoublePointsCount");
            DoublePointsActivated();
        }
    }

    void DoublePointsActivated()
    {
        doublePointsLabel.text = "x2";
        card.specials.DoublePoints.status = 2;
        card.isDoublePoints = true;
        card._id = _id;
        MatchCtrl.FireDoublePointsEvent(card);
    }

    public void cancelDoublePointsCounter()
    {
        CancelInvoke("DoublePointsCount");
        doublePointsLabel.text = card != null && card.isDoublePoints && card.specials != null && card.specials.DoublePoints != null && card.specials.DoublePoints.status == 2 ? "x2" : string.Empty;
    }

    /// <summary>
    /// Shows the specials buttons that can be used on this card now: the card is the user's own and
    /// runs, specials are left and the special was not used on it yet.
    /// </summary>
    public void UpdateSpecials()
    {
        bool running = card != null && card.userid == Main.AppUser._id && card.status == 1 && activationLeft == 0 && !sendingSpecial;
        bool left = MatchCtrl.specials > 0;
        NGUITools.SetActive(doublePointsBtn, running && left && !card.isDoublePoints && !card.isDoublePointsActivating);
        NGUITools.SetActive(doubleTimeBtn, running && left && card.cardType != "Overall" && windowLeft > 0 && !card.isDoubleTime && !card.isDoubleTimeActivating);
    }

    public void playDoublePoints()
    {
        playSpecial("DoublePoints");
    }

    public void playDoubleTime()
    {
        playSpecial("DoubleTime");
    }

    // Plays a special on this card through the server; the answer is the updated card.
    void playSpecial(string special)
    {
        if (card == null || card.status != 1 || MatchCtrl.specials <= 0 || sendingSpecial)
            return;

        sendingSpecial = true;
        UpdateSpecials();
        Hashtable body = new Hashtable();
        body.Add("specialType", special);
        body.Add("userid", Main.AppUser._id);
        BedbugRest.API.PostOne(Main.Settings.apis["gamecards"] + "/" + _id + "/specials", body, (HTTPRequest req, HTTPResponse res) =>
        {
            sendingSpecial = false;
            if (res == null || !res.IsSuccess)
            {
                MessagePanel.Instance.animMessage(res != null ? res.DataAsText : "No answer", string.Empty, "evmevik-Logo", 5f, 0f);
                UpdateSpecials();
                return;
            }

            PlayCard updated = JsonMapper.ToObject<PlayCard>(res.DataAsText);
            if (string.IsNullOrEmpty(updated.id))
                updated.id = _id;
            updated._id = _id;
            MatchCtrl.specials--;
            MatchCtrl.FirePowerEvent(updated);
        }, Main.AppUser.token);
    }
}
