/*
 * Displays one poll: its question, up to four answer choices for voting, and result bars that
 * animate up to each answer's percentage. updatePoll fills both the choice slots and the bar slots
 * from a Poll, shows one group or the other based on hasAlreadyVoted, and schedules delayed table
 * layout. updateAnswer posts the chosen answer id, which updatePoll stored as the answer object's
 * name. OnPollPost passes the returned poll back into updatePoll with hasAlreadyVoted forced to 1,
 * which switches the view to results. Bar fills run through iTween, which calls one of four
 * per-slot handlers by method name.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class PollCtrl : MonoBehaviour
{
	/// <summary>
	/// Last poll shown; delayRepoTable reads its answer count and updateAnswer its id, so
	/// updatePoll must run before either.
	/// </summary>
	private Poll thisPoll;

	public UILabel question;

	public UITexture bannerPic;

	public Animation bannerAnim;

	public UITable parentTable;

	public UITable choicesTable;

	public UITable barsTable;

	/// <summary>
	/// The slot lists below are parallel, indexed 0 to 3; updatePoll touches indices 0 to 3
	/// unconditionally, so each needs at least four entries and no more than that many poll
	/// answers.
	/// </summary>
	public List<GameObject> answerObjs = new List<GameObject>();

	public List<UILabel> answers = new List<UILabel>();

	public List<UITexture> answerimgs = new List<UITexture>();

	public List<GameObject> bars = new List<GameObject>();

	public List<UILabel> persantages = new List<UILabel>();

	public List<UILabel> names = new List<UILabel>();

	public List<UITexture> imgs = new List<UITexture>();

	public List<UIProgressBar> progresses = new List<UIProgressBar>();

	public UILabel yourAnswer;

	/// <summary>
	/// Argument table built by fillToAmount and handed to iTween.ValueTo.
	/// </summary>
	private Hashtable ht;

	public void updatePoll(Poll poll)
	{
		thisPoll = poll;
		question.text = LocalizationManager.FixRTL_IfNeeded(poll.text[getUsedLang(poll.text)], 50, true);
		if (LocalizationManager.IsRight2Left)
		{
			question.alignment = NGUIText.Alignment.Right;
		}
		else
		{
			question.alignment = NGUIText.Alignment.Left;
		}
		// Hide and empty all four slots first so slots filled by an earlier poll with more answers
		// do not stay visible.
		for (int i = 0; i < 4; i++)
		{
			NGUITools.SetActive(answerObjs[i], false);
			NGUITools.SetActive(bars[i], false);
			progresses[i].value = 0f;
		}
		for (int j = 0; j < poll.answers.Count; j++)
		{
			answers[j].text = LocalizationManager.FixRTL_IfNeeded(poll.answers[j].text[getUsedLang(poll.answers[j].text)], 0, false);
			// The answer id travels in the object's name; updateAnswer reads it back as
			// "answerid".
			answerObjs[j].name = poll.answers[j]._id;
			// yourAnswer is only written on a match; otherwise it keeps whatever text it had
			// before.
			if (poll.hasAnswered != null && poll.hasAnswered == poll.answers[j]._id)
			{
				yourAnswer.text = LocalizationManager.FixRTL_IfNeeded(LocalizationManager.GetTermTranslation("You_answered", false) + " " + BedBugTools.GetStringByLocPrefs(poll.answers[j].text), 0, true);
			}
			if (poll.answers[j].img != null)
			{
				BedBugTools.loadImageOnUITextureAndResize(answerimgs[j], poll.answers[j].img, 64, 64, FadeInOnLoad, 0f, true);
			}
			NGUITools.SetActive(answerObjs[j], true);
			// Percent becomes a 0 to 1 fill, e.g. 45 gives 0.45.
			fillToAmount(poll.answers[j].percent / 100f, 3.5f, progresses[j]);
			// Final text is set now, but the tween's update handler overwrites it while the bar
			// animates.
			persantages[j].text = poll.answers[j].percent + "%";
			names[j].text = LocalizationManager.FixRTL_IfNeeded(poll.answers[j].text[getUsedLang(poll.answers[j].text)], 0, false);
			if (poll.answers[j].img != null)
			{
				BedBugTools.loadImageOnUITextureAndResize(imgs[j], poll.answers[j].img, 64, 64, FadeInOnLoad, 0f, true);
			}
			NGUITools.SetActive(bars[j], true);
		}
		choicesTable.Reposition();
		barsTable.Reposition();
		barsTable.transform.localPosition = Vector3.zero;
		if (poll.hasAlreadyVoted == 1)
		{
			NGUITools.SetActive(choicesTable.transform.parent.gameObject, false);
			NGUITools.SetActive(barsTable.transform.parent.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(choicesTable.transform.parent.gameObject, true);
			NGUITools.SetActive(barsTable.transform.parent.gameObject, false);
		}
		if (poll.sponsor != null)
		{
			BedBugTools.loadImageOnUITextureAndResize(bannerPic, poll.sponsor.banner, 320, 75, openBanner, 1f, true);
		}
		// Child tables are offset after 0.1 s and the parent is laid out after 0.2 s, so the
		// parent uses the children's final positions.
		StartCoroutine(delayRepoTable(barsTable, 0.1f));
		StartCoroutine(delayRepoTable(choicesTable, 0.1f));
		StartCoroutine(repositionDelay(parentTable, 0.2f));
	}

	private IEnumerator repositionDelay(UITable table, float delay)
	{
		yield return new WaitForSeconds(delay);
		table.repositionNow = true;
		table.Reposition();
	}

	private IEnumerator delayRepoTable(UITable table, float delay)
	{
		yield return new WaitForSeconds(delay);
		// The choices table sits at y 40 for more than two answers and at y 20 otherwise; any
		// other table goes to the origin.
		if (table == choicesTable)
		{
			if (thisPoll.answers.Count > 2)
			{
				table.transform.localPosition = new Vector3(0f, 40f, 0f);
			}
			else
			{
				table.transform.localPosition = new Vector3(0f, 20f, 0f);
			}
		}
		else
		{
			table.transform.localPosition = new Vector3(0f, 0f, 0f);
		}
	}

	private void fillToAmount(float fillTo, float speed, UIProgressBar fillSprite)
	{
		// The slot is chosen by reference; each slot has its own onupdate handler name and a
		// staggered delay of 0, 0.5, 1.5 or 2 s. If no slot matches, ht keeps its previous table.
		if (fillSprite == progresses[0])
		{
			ht = iTween.Hash("from", 0, "to", fillTo, "time", 1f, "onupdate", "changeFillValue0", "easetype", iTween.EaseType.easeOutCubic);
		}
		else if (fillSprite == progresses[1])
		{
			ht = iTween.Hash("from", 0, "to", fillTo, "time", 1f, "delay", 0.5f, "onupdate", "changeFillValue1", "easetype", iTween.EaseType.easeOutCubic);
		}
		else if (fillSprite == progresses[2])
		{
			ht = iTween.Hash("from", 0, "to", fillTo, "time", 1f, "delay", 1.5f, "onupdate", "changeFillValue2", "easetype", iTween.EaseType.easeOutCubic);
		}
		else if (fillSprite == progresses[3])
		{
			ht = iTween.Hash("from", 0, "to", fillTo, "time", 1f, "delay", 2f, "onupdate", "changeFillValue3", "easetype", iTween.EaseType.easeOutCubic);
		}
		iTween.ValueTo(base.gameObject, ht);
	}

	private void changeFillValue0(float newValue)
	{
		progresses[0].value = newValue;
		// Truncates, so 0.456 shows "45%".
		persantages[0].text = (int)(newValue * 100f) + "%";
	}

	private void changeFillValue1(float newValue)
	{
		progresses[1].value = newValue;
		persantages[1].text = (int)(newValue * 100f) + "%";
	}

	private void changeFillValue2(float newValue)
	{
		progresses[2].value = newValue;
		persantages[2].text = (int)(newValue * 100f) + "%";
	}

	private void changeFillValue3(float newValue)
	{
		progresses[3].value = newValue;
		persantages[3].text = (int)(newValue * 100f) + "%";
	}

	private void FadeInOnLoad(UITexture texture)
	{
		// Unity's object test also fails for a destroyed texture.
		if (texture)
		{
			UITweener tween = texture.GetComponent<UITweener>();
			if (tween)
			{
				tween.PlayForward();
			}
			else
			{
				// Without a tweener, fade alpha to 1 over 0.3 s.
				TweenAlpha.Begin(texture.gameObject, 0.3f, 1f);
			}
		}
	}

	private void openBanner(UITexture obj)
	{
		bannerAnim.Play("bannerAnimOpen");
		StartCoroutine(repoPollsGrid());
	}

	private IEnumerator repoPollsGrid()
	{
		yield return new WaitForSeconds(0.5f);
		// Re-lays out the poll list 0.5 s after the banner open animation starts.
		parentTable.Reposition();
	}

	public void updateAnswer(GameObject answerObj)
	{
		string name = answerObj.name;
		Hashtable hashtable = new Hashtable();
		hashtable.Add("userid", Main.AppUser._id);
		hashtable.Add("answerid", name);
		Debug.Log(LitJson.JsonMapper.ToJson(hashtable));
		// The loader stays visible until OnPollPost runs.
		Loader.Visible(true);
		BedbugRest.API.PostOneCard(string.Concat(Main.Settings.apis["polls"], "/", thisPoll._id, "/vote"), hashtable, OnPollPost);
		ReportingModule.LogEvent("Answers Poll", new Dictionary<string, string>
		{
			{
				"Poll name",
				thisPoll._id
			},
			{
				"Poll answer",
				name
			}
		}, false);
	}

	private void OnPollPost(BestHTTP.HTTPRequest originalRequest, BestHTTP.HTTPResponse response)
	{
		// Hidden before the failure check so it also clears on failure; a failed vote leaves the
		// displayed poll unchanged.
		Loader.Visible(false);
		if (response == null || !response.IsSuccess)
		{
			return;
		}
		Debug.Log(response.DataAsText);
		Poll poll = LitJson.JsonMapper.ToObject<Poll>(response.DataAsText);
		// Forced to 1 so the results view is shown whatever the response held.
		poll.hasAlreadyVoted = 1;
		updatePoll(poll);
	}

	private string getUsedLang(Dictionary<string, string> dictionary)
	{
		string currentLanguageCode = LocalizationManager.CurrentLanguageCode;
		// Falls back to "en" without checking for it, so callers need every text dictionary to
		// contain "en".
		return (!dictionary.ContainsKey(currentLanguageCode)) ? "en" : currentLanguageCode;
	}
}
