/*
 * Fills a star item with the user's round picture, name, title count and one row per title.
 */
using UnityEngine;
using I2.Loc;

public class starsItemPrototypeController : MonoBehaviour
{

    public UITexture userTexture;
    public UILabel userName, userLevel;
    public UIGrid titlesGrid;
    public GameObject titlePrefab;
    public UIScrollView starsScrollview;
    public GameObject divider;

    /// <summary>
    /// Only shows or hides the divider.
    /// </summary>
    public void set( bool showDivider = true)
    {
        divider.SetActive(showDivider);
    }

    internal void set(EvmevikStar star, bool showDivider= true )
    {

        divider.SetActive(showDivider);
        BedBugTools.LoadCircularImageAndCrop(userTexture, star.user.picture, 64, 64, null, 1f, true);
        // Only names containing Arabic characters get the right-to-left fix; other names are shown
        // as stored.
        if (star.user.username.HasArabicCharacters())
            userName.text = LocalizationManager.ApplyRTLfix(star.user.username, 0, true);
        else
            userName.text = star.user.username;
        
        // The level label shows how many titles the star has; three titles show "3".
        userLevel.text = star.titles.Count.ToString();
        foreach (StarTitle st in star.titles)
        {
            GameObject titleItem = NGUITools.AddChild(titlesGrid.gameObject, titlePrefab);
            starsTitlePrototypeController titleCtrl = titleItem.GetComponent<starsTitlePrototypeController>();
            titleCtrl.set(st);
            titlesGrid.repositionNow = true;
        }
        // Repositions the titles grid and resets the scroll view once all rows have been added.
        titlesGrid.repositionNow = true;
        starsScrollview.ResetPosition();

    }
}
