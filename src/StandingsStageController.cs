/*
 * Sets a stage title and, for a knockout round, adds one match row for each scheduled event.
 */
using UnityEngine;
using I2.Loc;

public class StandingsStageController : MonoBehaviour
{

    public UILabel Label;
    public UITable StageGrid;
    public GameObject KnockoutMatchPrefab;

    /// <summary>
    /// A group stage gets only its title here; no rows are added.
    /// </summary>
    internal void create(Group _group)
    {
        Label.text = LocalizationManager.FixRTL_IfNeeded(_group.name.GetStringByLocPrefs(), 0, false);
    }

    internal void create(KnockoutRound _knockoutRound)
    {
        Label.text = LocalizationManager.FixRTL_IfNeeded(_knockoutRound.name.GetStringByLocPrefs(), 0, false);

        // When StageGrid is unassigned, it falls back to the nearest UITable in the parents, so
        // the match rows join the enclosing table.
        if (StageGrid == null)
            StageGrid = NGUITools.FindInParents<UITable>(this.gameObject);

        foreach (ScheduledMatch match in _knockoutRound.events)
        {
            GameObject knockoutResultObj = NGUITools.AddChild(StageGrid.gameObject, KnockoutMatchPrefab);
            StandingsKnockoutMatchController matchController = knockoutResultObj.GetComponent<StandingsKnockoutMatchController>();
            matchController.create(match);
        }
    }

}
