/*
 * Fills one row of a standings table from a Standing record, or blanks the row with dashes; the
 * played-games label is optional, so rows without that column still work.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamStandingController : MonoBehaviour
{
    public UILabel RankLabel;
    public UILabel TeamName;
    public UILabel WinsLabel;
    public UILabel DrawsLabel;
    public UILabel LossesLabel;
    public UILabel PointsLabel;
    public UILabel GoalsLabel;
    public UILabel PlayedLabel;

    internal void create(Standing _teamStanding)
    {

        RankLabel.text = _teamStanding.rank.ToString();
        // The team name goes through the locale-specific text helper first, then through the
        // right-to-left fix.
        TeamName.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(_teamStanding.teamName));
        WinsLabel.text = _teamStanding.wins.ToString();
        LossesLabel.text = _teamStanding.losses.ToString();
        DrawsLabel.text = _teamStanding.ties.ToString();
        // Shows goal difference rather than goals scored: 12 for and 7 against gives 5, while 4
        // for and 7 against gives -3.
        GoalsLabel.text = (_teamStanding.goalsFor - _teamStanding.goalsAgainst).ToString();
        PointsLabel.text = _teamStanding.points.ToString();
        if (PlayedLabel != null)
            PlayedLabel.text = _teamStanding.gamesPlayed.ToString();
    }

    public void Reset()
    {
        RankLabel.text = "-";
        TeamName.text = "-";
        WinsLabel.text = "-";
        LossesLabel.text = "-";
        DrawsLabel.text = "-";
        GoalsLabel.text = "-";
        PointsLabel.text = "-";
        if (PlayedLabel != null)
            PlayedLabel.text = "-";
    }
}
