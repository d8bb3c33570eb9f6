using UnityEngine;

/// <summary>
/// One match row of the schedule. A click opens the match for a user who can use the VIP features
/// on it; any other user gets the match entry paywall first, and the match opens once that
/// purchase completes.
/// </summary>
public class scrollMatchCtrl : MonoBehaviour
{
    public string match_id;
    public bool completed;
    public ScheduledMatch matchInfo;
    public UITexture competition_banner;

    void OnClick()
    {
        OpenMatch();
    }

    public void OpenMatch()
    {
        if (string.IsNullOrEmpty(match_id))
            return;

        if (Main.canUseVipFeatures(match_id))
        {
            Main.Instance.openView("match", match_id);
            return;
        }

        string id = match_id;
        PaymentModule.purchaseCompleted = (PaymentModule.PRODUCTS product) =>
        {
            Main.Instance.openView("match", id);
        };
        PaymentModule.purchase_match_entry(match_id, matchInfo);
    }
}
