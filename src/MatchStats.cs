using UnityEngine;

/// <summary>
/// The match screen's statistics panel: one label per team and one fill bar per team for each
/// statistic, filled by MatchCtrl.PopulateStats.
/// </summary>
public class MatchStats : MonoBehaviour
{
    public UITable statsTable;

    [Space(10)]
    public GameObject possessionStat;
    public UILabel team1_possesion;
    public UILabel team2_possesion;
    /// <summary>
    /// Possession has a single fill bar (team 1's) and its own GameObject, possessionStat. Every
    /// other statistic has a label and a fill bar for each team.
    /// </summary>
    public UISprite team1_possesion_fill;

    [Space(10)]
    public UILabel team1_corner;
    public UILabel team2_corner;
    public UISprite team1_corner_fill;
    public UISprite team2_corner_fill;

    [Space(10)]
    public UILabel team1_target;
    public UILabel team2_target;
    public UISprite team1_target_fill;
    public UISprite team2_target_fill;

    [Space(10)]
    public UILabel team1_offside;
    public UILabel team2_offside;
    public UISprite team1_offside_fill;
    public UISprite team2_offside_fill;

    [Space(10)]
    public UILabel team1_free;
    public UILabel team2_free;
    public UISprite team1_free_fill;
    public UISprite team2_free_fill;

    [Space(10)]
    public UILabel team1_yellow;
    public UILabel team2_yellow;
    public UISprite team1_yellow_fill;
    public UISprite team2_yellow_fill;

    [Space(10)]
    public UILabel team1_red;
    public UILabel team2_red;
    public UISprite team1_red_fill;
    public UISprite team2_red_fill;
}
