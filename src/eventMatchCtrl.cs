/*
 * Displays one match event row and can switch it into a substitution layout with the minute and
 * the incoming and outgoing players.
 */
using UnityEngine;

public class eventMatchCtrl : MonoBehaviour {
    public string id;
    public UILabel descLabel;
    public UILabel infoLabel;
    public UILabel timeLabel;
    public UILabel timestamp;
    [Space(5)]
    public GameObject SubGameobject;
    public UILabel playerOutLabel;
    public UILabel playerInLabel;

    void Start(){
        // Snaps the row to x = 0 in its parent, keeping y and z.
        Vector3 newpos = this.transform.localPosition;
        newpos.x = 0;
        this.transform.localPosition = newpos;
    }

    public void labelCorrection()
    {
        // Stops the appear animation once the row has description text or the substitution panel
        // is shown.
        if (descLabel.text.Length > 0 || SubGameobject.activeSelf) {
            this.GetComponent<Animation>().Stop("eventAppear");
        }
    }

    internal void setSubData(GameEvent gevent)
    {
        // The minute is followed by an apostrophe, so a time of 67 shows as 67'.
        timeLabel.text = gevent.time.ToString()+"'";
        if (gevent.players != null && gevent.players.Count > 1)
        {
            // players[1] fills the out label and players[0] fills the in label. With only one
            // player, just the in label is set.
            playerOutLabel.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(gevent.players[1].name), 0, true);
        }
        if (gevent.players != null && gevent.players.Count > 0)
        {
            playerInLabel.text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(BedBugTools.GetStringByLocPrefs(gevent.players[0].name), 0, true);
        }
        SubGameobject.SetActive(true);
    }
}
