using UnityEngine;

/// <summary>
/// The Facebook avatar button: shows the user's Facebook picture when the profile picture is one.
/// </summary>
public class fbavatarloader : MonoBehaviour
{
    public UITexture avatar;

    /// <summary>
    /// picture is "fb:" and the Graph id, as the profile stores it; the button then loads that
    /// user's Graph picture. Any other picture leaves the button as it is.
    /// </summary>
    public void SetTextureToFBPic(string picture)
    {
        if (string.IsNullOrEmpty(picture) || !picture.StartsWith("fb:"))
            return;
        if (avatar == null)
            avatar = GetComponentInChildren<UITexture>();
        BedBugTools.loadImageOnUITextureAndResize(avatar, picture, 128, 128);
    }
}
