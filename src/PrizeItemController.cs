/*
 * Fills one prize entry with rank and info text and a URL-loaded image sized twice the panel width
 * by 186.
 */
using UnityEngine;

public class PrizeItemController : MonoBehaviour
{
    public UILabel rankLabel;
    public UITexture prizeImage;
    public UILabel infoLabel;
    public UIWidget Panel;

    public void Set(string rank, string imageUrl, string info)
    {
        BedBugTools.LoadImageOnUITextureAndFill(prizeImage, imageUrl, Panel.width * 2, 186, null, 1f, true);
        rankLabel.text = rank;
        infoLabel.text = info;
    }
}
