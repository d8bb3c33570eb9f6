/*
 * Main bottom navigation bar. Each button opens a named view through Main.Instance.openView and
 * highlights one of the Lines markers. A two-second lock ignores further taps while a view switch
 * is under way. Most buttons highlight in the view-open callback, while prizes and news highlight
 * immediately. Start shows either the prizes or the achievements button, depending on
 * Main.Settings.prizes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class btmMenuCtrl : MonoBehaviour {

    public int lineToOpen;

	public GameObject[] Lines = new GameObject[5];

    /// <summary>
    /// Set to 1 by lockBottomMenu and reset to 0 by unlockBottomMenu two seconds later.
    /// </summary>
    private int bottomMenuLocked = 0;
    public GameObject prizesBtn;
    public GameObject achievementsBtn;



	// Use this for initialization
	void Start () {
        setBtns();
    }

	public void openMatches(){
        if (bottomMenuLocked == 1)
        {
            return;
        }

        lockBottomMenu();

        Main.Instance.openView("matches", null, false, () => { openLine(0); });
	}

    void lockBottomMenu()
    {
        bottomMenuLocked = 1;
        // Invoke looks up the method by its name string, so renaming unlockBottomMenu would leave
        // the menu locked for good.
        Invoke("unlockBottomMenu", 2f);
    }

    void unlockBottomMenu()
    {
        bottomMenuLocked = 0;
    }
	
	public void openLeaders(){
        if (bottomMenuLocked == 1)
        {
            return;
        }

        lockBottomMenu();

        Main.Instance.openView("leaders",null,false, () => { openLine(1); });

    }

    public void openPrizes()
    {
        if (bottomMenuLocked == 1)
        {
            return;
        }

        lockBottomMenu();

        Main.Instance.openView("prizes",null,false);
        openLine(2);
    }

	public void openfavs(){
        if (bottomMenuLocked == 1)
        {
            return;
        }

        lockBottomMenu();

        Main.Instance.openView("favteam", null, false, () => { openLine(2); });

	}

	public void openStandings(){
        if (bottomMenuLocked == 1)
        {
            return;
        }

        lockBottomMenu();

        Main.Instance.openView("standings", null, false, () => { openLine(3); });

	}

	public void openNews(){
        if (bottomMenuLocked == 1)
        {
            return;
        }

        lockBottomMenu();


        publicationQuerry query = new publicationQuerry();
        query.limit = 30;
        query.type = "News";

        Main.Instance.openView("news",query,false);
        openLine(4);

	}

    public void openPolls() {
        if (bottomMenuLocked == 1)
        {
            return;
        }

        lockBottomMenu();

        Main.Instance.openView("polls", null, false, () => { openLine(4); });

    }

	//select the correct line accoring to menu num
	public void openLine(int lineNum){
		for(int m = 0; m < Lines.Length; m++){
			NGUITools.SetActive(Lines[m],false);
		}
        // Passing -1 clears every marker without highlighting any.
        if (lineNum != -1)
        {
            NGUITools.SetActive(Lines[lineNum], true);
        }
	}

    void onTransitionInStart(viewData _viewdata = null)
    {
        print("Do something when the transition In Starts");

        StartCoroutine(delayStartAlpha(0.1f));
    }

    IEnumerator delayStartAlpha(float delay)
    {
        yield return new WaitForSeconds(delay);
        // A zero duration sets the alpha to 1 at once, 0.1 s after the transition begins.
        TweenAlpha.Begin(gameObject, 0f, 1);
    }

    void onTransitionOutStart()
    {
        print("Do something when the transition Out Starts");

        TweenAlpha.Begin(gameObject, 0.6f, 0);
    }

    public void setBtns()
    {
        prizesBtn.SetActive(Main.Settings.prizes);
        achievementsBtn.SetActive(!Main.Settings.prizes);

    }

}
