/*
 * Loads the polls for the current match and user, and builds one poll widget per active poll in a
 * table inside a scroll view. openMatchPolls clears the old widgets and sends the request, and
 * OnGetMatchPolls builds the new ones.
 */
using UnityEngine;
using BestHTTP;
using LitJson;
using System.Collections.Generic;

public class matchPollsCtrl : MonoBehaviour {

	public UITable polls_grid;
	public GameObject pollPrefab;
	private List<Poll> Polls = new List<Poll>();
	private string polls_endpoint = "/polls/";
	
	public void openMatchPolls () {
	// Only active children are destroyed, so inactive children of the table are kept.
	foreach (Transform child in polls_grid.GetChildList ())
	{
		if(child.gameObject.activeSelf){
			NGUITools.Destroy (child.gameObject);
		}
	}
		
		BedbugRest.API.GetAll(Main.Settings.apis["polls"]+"/"+MatchCtrl.matchid+"/tag/"+Main.AppUser._id+"/user/", OnGetMatchPolls  );
		Loader.Visible(true);
	}
	
	/// <summary>
	/// Error statuses show the response body as a message. A 200 or 304 replaces the Polls list
	/// with the parsed response.
	/// </summary>
	public void OnGetMatchPolls(HTTPRequest req, HTTPResponse res)
	{
        if (res.StatusCode != 200 && res.StatusCode != 304)
        {
            Loader.Visible(false);
            MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5);
            return;
        }
		
		Loader.Visible(false);
		Debug.Log( res.DataAsText );
		Polls = JsonMapper.ToObject<List<Poll>>(res.DataAsText);



        if (Polls.Count > 0) {
				
			foreach(Poll poll in Polls) {
                // Inactive polls get no widget. Each new widget is filled by its own PollCtrl.
                if (poll.active)
                {

                    GameObject go = NGUITools.AddChild(polls_grid.gameObject, this.pollPrefab);
                    NGUITools.SetActive(go, true);

                    PollCtrl pollscr = go.GetComponent<PollCtrl>();
                    pollscr.updatePoll(poll);
                }
			}
		} else {
			MonoBehaviour.print("There are no Polls yet");
		}
		
		// The table is laid out after all widgets are added, and the scroll view goes back to the
		// top.
		polls_grid.Reposition();
		polls_grid.transform.parent.gameObject.GetComponent<UIScrollView>().ResetPosition();
			
		Loader.Visible(false);
	}
}
