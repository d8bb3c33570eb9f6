/*
 * Loads the stars list from the data API when the view opens and builds one item per star, using
 * the Arabic or English prefab for the current language. An empty list shows the matching info
 * panel instead of the scroll view. Leaving the view destroys the items, so the next visit starts
 * empty. EvmevikStar and StarTitle are the shapes the JSON reply is mapped onto.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using BestHTTP;
using LitJson;

public class StarsController : View {

    public UIScrollView StarsScrollview;
    public UITable StarsGrid;
    public GameObject StarItemPrefab_en;
    public GameObject StarItemPrefab_ar;
    public GameObject starsInfoGameobject_ar;
    public GameObject starsInfoGameobject_en;

    public void onTransitionInStart(viewData _viewData)
    {
        hasLoaded = false;
        // The reply arrives in OnStarsCallback, which hides the loader again.
        BedbugRest.API.GetAll(Main.Settings.apis["data"] + "/stars", OnStarsCallback);
        Loader.Visible(true);
    }
    /// <summary>
    /// Fades a texture to full opacity over half a second.
    /// </summary>
    private void FadeInOnLoad(UITexture texture)
    {
        TweenAlpha.Begin(texture.gameObject, .5f, 1f);
    }

    public void OnStarsCallback(HTTPRequest req, HTTPResponse res)
    {
        // hasLoaded is set on every reply, failed ones included.
        hasLoaded = true;

        GameObject prefab;
        if (LocalizationManager.CurrentLanguageCode == "ar")
        {
             prefab = StarItemPrefab_ar;
        } else
        {
             prefab = StarItemPrefab_en;
        }

        int counter = 0;
        // On a failed or missing reply, no items are built and the info panels and scroll view
        // keep their state; the grid is still repositioned and the loader hidden.
        if (res != null && res.IsSuccess)
        {
            List<EvmevikStar> stars = JsonMapper.ToObject<List<EvmevikStar>>(res.DataAsText);
            foreach (EvmevikStar star in stars)
            {
                GameObject starItem = NGUITools.AddChild(StarsGrid.gameObject, prefab);
                starsItemPrototypeController itemCtrl = starItem.GetComponent<starsItemPrototypeController>();
                // counter > 0 hides the divider on the first item only.
                itemCtrl.set(star, counter > 0);
                counter++;
            }
            if (stars.Count == 0)
            {
                if (LocalizationManager.CurrentLanguageCode == "ar")
                {
                    starsInfoGameobject_ar.SetActive(true);
                    starsInfoGameobject_en.SetActive(false);
                }
                else
                {
                    starsInfoGameobject_ar.SetActive(false);
                    starsInfoGameobject_en.SetActive(true);
                }
                StarsScrollview.gameObject.SetActive(false);
            } else
            {
                starsInfoGameobject_ar.SetActive(false);
                starsInfoGameobject_en.SetActive(false);
                StarsScrollview.gameObject.SetActive(true);
            }
        }


        StarsGrid.repositionNow = true;
        StarsScrollview.ResetPosition();
        Loader.Visible(false);
    }

    public void onTransitionOutStart()
    {
        NGUITools.DestroyChildren(StarsGrid.transform);
        StarsScrollview.ResetPosition();
        StarsGrid.repositionNow = true;
    }
}

class EvmevikStar
{
    public int rank;
    public User user;
    public List<StarTitle> titles;
}

public class StarTitle
{
    public string iconUrl;
    public Dictionary<string, string> text;
    public string date;
}
