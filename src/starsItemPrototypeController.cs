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

    public void set( bool showDivider = true)
    {
        divider.SetActive(showDivider);
    }

    internal void set(EvmevikStar ss, bool showDivider= true )
    {

        divider.SetActive(showDivider);
        BedBugTools.LoadCircularImageAndCrop(userTexture, ss.user.picture, 64, 64, null, 1f, true);
        if (ss.user.username.HasArabicCharacters())
            userName.text = LocalizationManager.ApplyRTLfix(ss.user.username, 0, true);
        else
            userName.text = ss.user.username;
        
        userLevel.text = ss.titles.Count.ToString();
        foreach (StarTitle st in ss.titles)
        {
            GameObject matchItem = NGUITools.AddChild(titlesGrid.gameObject, titlePrefab);
            starsTitlePrototypeController btmpc = matchItem.GetComponent<starsTitlePrototypeController>();
            btmpc.set(st);
            titlesGrid.repositionNow = true;
        }
        titlesGrid.repositionNow = true;
        starsScrollview.ResetPosition();

    }
}
