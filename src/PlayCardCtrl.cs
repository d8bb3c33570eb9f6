/*
 * Loads the cards the user can still play in a match, pages them into the fixed slots, and then
 * runs a three-step choice: pick a card, pick one of its options, play it. The state shared across
 * these steps is matchId, the playable list, the page, the selected card and option, and the
 * sending flag. Initialize must run first, because matchId and playable come from it. selectCard
 * must come before selectOption, which is what reveals the play button. goBack and CloseOptions
 * clear the selection and leave the loaded cards in place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BestHTTP;
using LitJson;

/// <summary>
/// The card play panel of the match screen. Initialize loads the cards the user can play in the
/// match from the gamecards API and shows them, a page at a time, in the PlayCard slots (a type
/// of card is offered only while cards of that type are left: MatchCtrl.instants, overalls).
/// A card chosen shows its options; an option chosen and played is sent to the server, and the
/// played card that it answers goes to MatchCtrl.OnCardPlay.
/// </summary>
public class PlayCardCtrl : MonoBehaviour
{
    /// <summary>
    /// The length of this array is the page size that ShowPage pages by.
    /// </summary>
    public PlayCard[] cardSlots = new PlayCard[5];
    public UILabel pageLabel;

    [Space(10)]
    public GameObject optionsPanel;
    public UILabel cardTitle;
    public UILabel cardText;
    public UILabel[] optionLabels = new UILabel[4];
    public UILabel[] optionPoints = new UILabel[4];
    public GameObject[] optionMarks = new GameObject[4];
    public GameObject playButton;

    // true while the panel is open (set by the match menu when it opens the panel)
    public bool CardsOpenCheck { get; set; }

    string matchId;
    List<PlayCard> playable = new List<PlayCard>();
    int page;
    PlayCard selectedCard;
    /// <summary>
    /// A value of -1 means no option is chosen yet, and playCard refuses to send while it is below
    /// 0.
    /// </summary>
    int selectedOption = -1;
    /// <summary>
    /// True while a play request is in flight, so a second tap cannot post the same card twice. It
    /// is cleared in the request's callback.
    /// </summary>
    bool sending;

    public void Initialize(string matchId)
    {
        this.matchId = matchId;
        // Emptying the list before the answer arrives means a slot still showing an earlier card
        // finds no match in selectCard until the new cards are shown.
        playable.Clear();
        page = 0;
        CloseOptions();

        Loader.Visible(true);
        BedbugRest.API.GetAll(Main.Settings.apis["gamecards"] + "/" + matchId + "/user/" + Main.AppUser._id, OnGetCards);
    }

    void OnGetCards(HTTPRequest req, HTTPResponse res)
    {
        Loader.Visible(false);
        if (res == null || !res.IsSuccess)
        {
            // On failure the slots keep their old content and playable stays empty.
            MessagePanel.Instance.animMessage(res != null ? res.DataAsText : "No answer", string.Empty, "evmevik-Logo", 5f, 0f);
            return;
        }

        // Cards typed "Overall" are kept only while MatchCtrl.overalls is above 0, and every other
        // type is kept only while MatchCtrl.instants is above 0. For example, with overalls 0 and
        // instants 2, only the non-Overall cards remain. The filter runs only when the cards load.
        playable = JsonMapper.ToObject<List<PlayCard>>(res.DataAsText)
            .Where(c => (c.cardType == "Overall") ? MatchCtrl.overalls > 0 : MatchCtrl.instants > 0)
            .ToList();
        ShowPage();
    }

    void ShowPage()
    {
        // This is ceiling division with at least one page. For example, 7 cards over 5 slots gives
        // (7+4)/5 = 2 pages, and 0 cards gives 0, raised to 1, so the label reads "1/1".
        int pages = Mathf.Max(1, (playable.Count + cardSlots.Length - 1) / cardSlots.Length);
        // Clamping stores the page back, so nextPage on the last page or previousPage on the first
        // page stays put instead of wrapping or going out of range.
        page = Mathf.Clamp(page, 0, pages - 1);
        for (int i = 0; i < cardSlots.Length; i++)
        {
            // For example, on page 1, slot 2 shows playable[7].
            int index = page * cardSlots.Length + i;
            if (index < playable.Count)
                cardSlots[i].refreshFull(playable[index]);
            else
            {
                // This clears the id that selectCard matches against, so an emptied slot stops
                // pointing at the card it showed before.
                cardSlots[i]._id = null;
                cardSlots[i].textLabel.text = string.Empty;
                cardSlots[i].emptyCard();
            }
        }
        pageLabel.text = (page + 1) + "/" + pages;
    }

    public void nextPage()
    {
        page++;
        ShowPage();
    }

    public void previousPage()
    {
        page--;
        ShowPage();
    }

    /// <summary>
    /// A slot clicked: shows that card's options.
    /// </summary>
    public void selectCard(GameObject slot)
    {
        PlayCard slotCard = slot.GetComponent<PlayCard>();
        // The slot's _id is matched against each playable card's id to get the full card with its
        // options. The method returns early when the slot has no PlayCard component or no card
        // matches.
        selectedCard = slotCard == null ? null : playable.FirstOrDefault(c => c.id == slotCard._id);
        if (selectedCard == null)
            return;

        // Forgets any option picked on the previous card, so the play button waits for a fresh
        // pick.
        selectedOption = -1;
        cardTitle.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(selectedCard.title.GetStringByLocPrefs());
        cardText.text = selectedCard.text != null ? I2.Loc.LocalizationManager.FixRTL_IfNeeded(TeamNames(selectedCard.text.GetStringByLocPrefs()), 0, true) : string.Empty;
        for (int i = 0; i < optionLabels.Length; i++)
        {
            // Option rows beyond the card's own options are hidden, so a card with two options
            // shows two rows.
            PlayCard.Option option = selectedCard.options != null && i < selectedCard.options.Length ? selectedCard.options[i] : null;
            NGUITools.SetActive(optionLabels[i].gameObject, option != null);
            NGUITools.SetActive(optionMarks[i], false);
            if (option == null)
                continue;
            optionLabels[i].text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(TeamNames(option.text.GetStringByLocPrefs()), 0, true);
            optionPoints[i].text = option.startPoints + "pts";
        }
        // The play button stays hidden until selectOption accepts an index.
        NGUITools.SetActive(playButton, false);
        NGUITools.SetActive(optionsPanel, true);
    }

    public void selectOption(int index)
    {
        // Rejects an index with no matching option on this card, such as a third button on a
        // two-option card.
        if (selectedCard == null || selectedCard.options == null || index < 0 || index >= selectedCard.options.Length || selectedCard.options[index] == null)
            return;
        selectedOption = index;
        for (int i = 0; i < optionMarks.Length; i++)
            NGUITools.SetActive(optionMarks[i], i == index);
        NGUITools.SetActive(playButton, true);
    }

    /// <summary>
    /// Plays the chosen card with the chosen option.
    /// </summary>
    public void playCard()
    {
        if (selectedCard == null || selectedOption < 0 || sending)
            return;
        // When no cards are left, the user gets a message and the panel closes instead of a
        // request being sent.
        if (MatchCtrl.cardsLeft <= 0)
        {
            MessagePanel.Instance.animMessage(I2.Loc.LocalizationManager.GetTermTranslation("mess_noMoreCards", true, 35, true), string.Empty, "evmevik-Logo", 5f, 0f);
            goBack();
            return;
        }

        // Found among the parent objects and captured by the callback below, which uses it once
        // the answer arrives.
        MatchCtrl match = GetComponentInParent<MatchCtrl>();
        Hashtable body = new Hashtable();
        body.Add("userid", Main.AppUser._id);
        body.Add("matchid", matchId);
        body.Add("gamecardDefinitionId", selectedCard.id);
        body.Add("optionId", selectedCard.options[selectedOption].optionId);
        body.Add("minute", match.minutes + 1);
        // The segment is the live match's state, or 0 when there is no live match data.
        body.Add("segment", match != null && match.liveMatch != null ? match.liveMatch.matchData.state : 0);

        sending = true;
        Loader.Visible(true);
        // Posts to the same address the cards were loaded from, signed with the user's token.
        BedbugRest.API.PostOne(Main.Settings.apis["gamecards"] + "/" + matchId + "/user/" + Main.AppUser._id, body, (HTTPRequest req, HTTPResponse res) =>
        {
            // Cleared before anything else, so a failed play can be tried again.
            sending = false;
            Loader.Visible(false);
            if (res == null || !res.IsSuccess)
            {
                MessagePanel.Instance.animMessage(res != null ? res.DataAsText : "No answer", string.Empty, "evmevik-Logo", 5f, 0f);
                return;
            }

            PlayCard played = JsonMapper.ToObject<PlayCard>(res.DataAsText);
            // The panel closes before the match handles the played card.
            goBack();
            if (match != null)
            {
                match.bottomMenu.closeToggle();
                match.OnCardPlay(played);
            }
        }, Main.AppUser.token);
    }

    /// <summary>
    /// Closes the panel (and the options of a chosen card).
    /// </summary>
    public void goBack()
    {
        CloseOptions();
        CardsOpenCheck = false;
        // Fades the panel's alpha to 0 over 0.3 seconds rather than deactivating it.
        TweenAlpha.Begin(gameObject, 0.3f, 0);
    }

    void CloseOptions()
    {
        // Only the selection is reset here; the loaded cards and the current page stay.
        selectedCard = null;
        selectedOption = -1;
        NGUITools.SetActive(optionsPanel, false);
    }

    static string TeamNames(string text)
    {
        if (text == null)
            return string.Empty;
        // For example, "[[home_team_name]] scores first" gets the home team's name from
        // MatchCtrl.stReturnName in place of the placeholder.
        return text.Replace("[[home_team_name]]", MatchCtrl.stReturnName("[[home_team_name]]"))
                   .Replace("[[away_team_name]]", MatchCtrl.stReturnName("[[away_team_name]]"));
    }
}
