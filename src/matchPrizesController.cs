/*
 * Fetches the prize pool for the current match and the user's country, then fills a table with one
 * card per prize. open clears the active cards, sends the request and shows the loader. OnResponse
 * hides the loader, parses a JSON list of pools and uses only the first pool. An empty list shows
 * the info object instead of cards. Each card gets the prize picture, a place label and a
 * localized description.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using BestHTTP;
using I2.Loc;

public class matchPrizesController : MonoBehaviour
{

    public GameObject info;
    public UITable prizes_grid;
    public GameObject prizePrefab;
    Pool _pool = new Pool();


    public void open()
    {

        // Only active children are destroyed, so inactive children stay under the table.
        foreach (var child in (prizes_grid.GetChildList()))
        {
            if (child.gameObject.activeSelf)
            {
                NGUITools.Destroy(child.gameObject);
            }
        }

        // The path is the leaderpay base, then "/pools/forgame/", the match id, a slash and the
        // user's country.
        BedbugRest.API.GetAll(Main.Settings.apis["leaderpay"] + "/pools/forgame/" + MatchCtrl.matchid + "/" + Main.AppUser.country, OnResponse);

        Loader.Visible(true);
    }

    public void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        // On failure the loader is hidden and the server text is shown as the message.
        if (res == null || res.IsSuccess == false)
        {
            Loader.Visible(false);
            if (res != null) MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo");
            return;
        }


        Loader.Visible(false);

        Debug.Log(res.DataAsText);

        List<Pool> pools = JsonMapper.ToObject<List<Pool>>(res.DataAsText);

        if (pools.Count > 0)
        {
            info.SetActive(false);
            // When there are several pools, only the first one fills the table.
            _pool = pools[0];
        }
        else
        {
            info.SetActive(true);
            return;
        }



        if (_pool.prizes.Count > 0)
        {

            for (int i = 0; i < _pool.prizes.Count; i++)
            {
                GameObject prize = NGUITools.AddChild(prizes_grid.gameObject, prizePrefab);
                NGUITools.SetActive(prize, true);

                // The prize picture is loaded into the card's "image" texture at 256 by 256.
                BedBugTools.loadImageOnUITextureAndResize(prize.transform.Find("image").GetComponent<UITexture>(), _pool.prizes[i].picture, 256, 256);

                // The card is named after its prize index, so cards follow the order of the
                // prizes.
                prize.name = i.ToString();

                var positions = _pool.prizes[i].positions;
                // Differing positions give a range, for example from 1 to 3 gives "1", its ending,
                // " - 3", its ending and " place".
                if (positions["from"] != positions["to"])
                {
                    prize.transform.Find("BgTop").GetComponentInChildren<UILabel>().text = positions["from"] + Pool.Prize.returnEnding(positions["from"]) + " - " + positions["to"] + Pool.Prize.returnEnding(positions["to"]) + " place";
                }
                else

                {
                    prize.transform.Find("BgTop").GetComponentInChildren<UILabel>().text = positions["from"] + Pool.Prize.returnEnding(positions["from"]) + " place";

                }

                prize.transform.Find("descriptionLabel").GetComponent<UILabel>().text = LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(_pool.prizes[i].text), 30);
            }
        }
        else
        {
            print("There are no Polls yet");
        }

        // The table is laid out and its parent scroll view reset only after every card has been
        // added.
        prizes_grid.Reposition();
        prizes_grid.transform.parent.gameObject.GetComponent<UIScrollView>().ResetPosition();

        Loader.Visible(false);

    }

}
