using System.Collections;
using UnityEngine;

/// <summary>
/// Sends a taunt (a localization term id) from one user to another through the users API.
/// </summary>
public class interactionMessageController
{
    public static void TermTaunt(simpleUser from, simpleUser to, string termId)
    {
        Hashtable message = new Hashtable();
        message.Add("from", from);
        message.Add("term", termId);
        BedbugRest.API.PostOne(Main.Settings.apis["users"] + "/" + to._id + "/messages", message,
            (req, res) => Debug.Log("Taunt " + termId + " to " + to.username + ": " + (res != null && res.IsSuccess ? "sent" : "failed")));
    }
}
