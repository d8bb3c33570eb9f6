/*
 * Fills one knockout match row with both teams' names and logos, then shows either the kickoff
 * date and time or the score, depending on the match state.
 */
using UnityEngine;
using I2.Loc;

public class StandingsKnockoutMatchController : MonoBehaviour {

	public UITexture Team1Image; 
	public UITexture Team2Image; 

	public UILabel Team1Label;
	public UILabel Team2Label;
    public UILabel MatchScore;
	public UILabel DateLabel;

	public void create(ScheduledMatch _matchData)
	{
		Team1Label.text = LocalizationManager.FixRTL_IfNeeded(_matchData.home_team.name.GetStringByLocPrefs(), 0, true);
		Team2Label.text = LocalizationManager.FixRTL_IfNeeded(_matchData.away_team.name.GetStringByLocPrefs(), 0, true);

        // A logo loads only when its URL is present, cropped to 100 by 100; otherwise the texture
        // keeps its prefab image.
        if(!string.IsNullOrEmpty(_matchData.home_team.logo))
        {
            BedBugTools.loadImageOnUITextureAndCrop(Team1Image, _matchData.home_team.logo, 100, 100, null);
        }

        if (!string.IsNullOrEmpty(_matchData.away_team.logo))
        {
            BedBugTools.loadImageOnUITextureAndCrop(Team2Image, _matchData.away_team.logo, 100, 100, null);
        }
        // A state below EventState.Played means not yet played: the date label gets the date and
        // time on two lines and is shown, while the score label is still set but hidden. From
        // Played upward it is the other way round.
        if (_matchData.state < (uint)EventState.Played )
            DateLabel.text = _matchData.start.ToShortDateString()+"\n"+ _matchData.start.ToShortTimeString();

        MatchScore.text = _matchData.home_score + " - " + _matchData.away_score;

        DateLabel.gameObject.SetActive(_matchData.state < (uint)EventState.Played);
        MatchScore.gameObject.SetActive(_matchData.state >= (uint)EventState.Played);
    }

}
