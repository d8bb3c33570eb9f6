using UnityEngine;
using LitJson;

/// <summary>
/// The match screen's small leaderboard strip. Each check reads the user's rank in the match's
/// mini leaderboard and, when it differs from the last rank seen in this match
/// (Main.AppUser.leaderCheckObj), slides in showing how many places the user went up or down.
/// </summary>
public class LeaderMini : MonoBehaviour
{
    public UILabel rankLabel;
    public UILabel pointsLabel;
    public UILabel moveLabel;
    public UISprite moveArrow;
    public Animation anim;

    public void leaderMiniCheck(string json, string matchid)
    {
        if (string.IsNullOrEmpty(json))
            return;

        Leaderboard mini;
        try { mini = JsonMapper.ToObject<Leaderboard>(json); }
        catch (JsonException) { return; }
        if (mini == null || mini.user == null || mini.user.rank <= 0)
            return;

        LeaderCheck check = Main.AppUser.leaderCheckObj;
        if (check == null)
            check = Main.AppUser.leaderCheckObj = new LeaderCheck();
        if (check.matchId != matchid)
        {
            check.matchId = matchid;
            check.lastPos = 0;
        }

        int rank = mini.user.rank;
        int moved = check.lastPos == 0 ? 0 : check.lastPos - rank;
        bool first = check.lastPos == 0;
        check.lastPos = rank;

        if (!first && moved == 0)
            return;

        rankLabel.text = rank.ToString();
        pointsLabel.text = mini.user.score + "pts";
        if (moved > 0)
        {
            moveLabel.text = "+" + moved;
            moveArrow.spriteName = "arrow_up";
        }
        else if (moved < 0)
        {
            moveLabel.text = moved.ToString();
            moveArrow.spriteName = "arrow_down";
        }
        else
        {
            moveLabel.text = string.Empty;
            moveArrow.spriteName = string.Empty;
        }
        anim.Play("leaderMini");
    }
}
