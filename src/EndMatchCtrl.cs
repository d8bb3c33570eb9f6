using UnityEngine;
using LitJson;

/// <summary>
/// The end-of-match summary: when the match is finalized it shows the user's final rank and
/// points from the match's mini leaderboard.
/// </summary>
public class EndMatchCtrl : MonoBehaviour
{
    public GameObject panel;
    public UILabel rankLabel;
    public UILabel pointsLabel;

    public void endMatchHandler(string json)
    {
        if (string.IsNullOrEmpty(json))
            return;

        Leaderboard board;
        try { board = JsonMapper.ToObject<Leaderboard>(json); }
        catch (JsonException) { return; }
        if (board == null || board.user == null)
            return;

        rankLabel.text = board.user.rank > 0 ? board.user.rank.ToString() : "-";
        pointsLabel.text = board.user.score + "pts";
        NGUITools.SetActive(panel, true);
    }

    public void close()
    {
        NGUITools.SetActive(panel, false);
    }
}
