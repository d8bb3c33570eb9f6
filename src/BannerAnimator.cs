using UnityEngine;

/// <summary>
/// The match screen's event banner: plays the clip named after a live event (bannerGoal,
/// bannerYellow, bannerRed, cardWon, cardLost) or shows a segment change ("First Half Starts")
/// in the state banner.
/// </summary>
public class BannerAnimator : MonoBehaviour
{
    public Animation anim;
    public UILabel stateLabel;
    public string stateClip = "bannerState";

    public void eventPlay(string clip)
    {
        anim.Stop();
        anim.Play(clip);
    }

    public void eventStatePlay(string state)
    {
        stateLabel.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(state);
        anim.Stop();
        anim.Play(stateClip);
    }
}
