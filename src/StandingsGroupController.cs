/*
 * Fills one standings group: it sets the group title and its alignment for the current text
 * direction, then adds a team row for each standing.
 */
using UnityEngine;
using I2.Loc;

public class StandingsGroupController : MonoBehaviour
{

    public UILabel Label;
    public UIGrid TeamsStandingsGrid;
    public UITable StageGrid;
    public GameObject TeamStandingPrerfab;

    /// <summary>
    /// The label is right-aligned for right-to-left languages and left-aligned otherwise. Rows go
    /// under StageGrid, which is looked up in the parents when unassigned; each row is named by its
    /// team id and filled by its TeamStandingController.
    /// </summary>
    internal void create(Group _group)
    {

        Label.text = LocalizationManager.FixRTL_IfNeeded(_group.name.GetStringByLocPrefs(), 0, false);
        if (LocalizationManager.IsRight2Left == true)
            Label.alignment = NGUIText.Alignment.Right;
        else
            Label.alignment = NGUIText.Alignment.Left;

        if (StageGrid == null)
            StageGrid = NGUITools.FindInParents<UITable>(this.gameObject);

        foreach (Standing standing in _group.teams)
        {
            GameObject teamItem = NGUITools.AddChild(StageGrid.gameObject, TeamStandingPrerfab);
            teamItem.name = standing.teamId;
            TeamStandingController teamController = teamItem.GetComponent<TeamStandingController>();
            teamController.create(standing);
        }

    }
}
