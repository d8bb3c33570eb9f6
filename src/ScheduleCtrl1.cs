/*
 * Builds a scrollable match schedule for the user's country. onTransitionInStart requests the
 * list, GetScheduleCallback stores it in Schedule and fills the competition popup, and
 * selectionChanged restarts PopulateSchedule for the chosen competition or "All Games".
 * PopulateSchedule sorts Schedule and clears the grid. It collects one entry per day into Dates
 * and fills the seven date labels around today through populateDateBtns. It then adds a divider
 * per day and a row per match, with short waits so each one slides into place. Dividers are named
 * by day and month, which is how selectDate finds the one to center.
 */
using BedbugRest;
using BestHTTP;
using I2.Loc;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScheduleCtrl1 : View
{
	# region gridVariables
	public UITable scheduleGrid;
	public bool populated;
	/// <summary>
	/// Index of today's date in Dates. It is -1 only while PopulateSchedule is still looking for
	/// today, and populateDateBtns reads up to three entries on each side of it.
	/// </summary>
	private int todayDatesCount;
	# endregion

	# region Match_Gameobjects
	public GameObject Match;
	private GameObject matchGO;
	# endregion

	# region Divider_Gameobjects
	public GameObject divider;
	private GameObject div;
	# endregion

	#region CenteringVariables
	public UILabel dateCenter;
	public UILabel datelabelL1;
	public UILabel datelabelL2;
	public UILabel datelabelL3;
	public UILabel datelabelR1;
	public UILabel datelabelR2;
	public UILabel datelabelR3;

	public UICenterOnChild matchesCenter;
	public UIPanel matchesScrollPanel;
	public Transform matchesGrid;
	public UIScrollView matchesScroll;
	private bool isPopulating;
	/// <summary>
	/// PopulateSchedule uses these so that the first divider is centered as soon as it exists.
	/// Today's divider, kept in toCenter, is centered again once every row is built.
	/// </summary>
	private bool firstDivCentered = false;
	private bool todayCentered = false;
	private Transform toCenter;

	#endregion

	#region Backend

	private List<ScheduledMatch> Schedule = new List<ScheduledMatch>();
	private List<DateTime> Dates = new List<DateTime>();

	private string ScheduleEndpoint = "/schedule/country/";
	#endregion


	public override void selectionChanged(string selection)
	{
		base.selectionChanged(selection);
		// Stopping by name works because the coroutine is also started by name. Any run still
		// adding rows ends here, so two runs never fill the grid at once.
		StopCoroutine("PopulateSchedule");
		StartCoroutine("PopulateSchedule", selection);
	}

	private void GetSchedule()
	{
		Loader.Visible(true);
		// The URL is the data API base, then the schedule endpoint, then the user's country.
		API.GetAll(Main.Settings.apis["data"] + ScheduleEndpoint + Main.AppUser.country, GetScheduleCallback);
	}

	/// <summary>
	/// Only 200 and 304 count as success; any other status shows the response body as a message, and
	/// a failure (or no answer) hides the loader and leaves the list unchanged.
	/// </summary>
	public void GetScheduleCallback(HTTPRequest req, HTTPResponse res)
	{
		if (res == null || res.StatusCode != 200 && res.StatusCode != 304)
		{
			Loader.Visible(false);
			if (res == null) return;
			print(res.StatusCode);
			MessagePanel.Instance.animMessage(res.DataAsText, string.Empty, "evmevik-Logo", 5, 0);
			return;
		}

		print(res.DataAsText);
		Schedule = JsonMapper.ToObject<List<ScheduledMatch>>(res.DataAsText);
		UIPopupList comp = gameObject.GetComponentInChildren<UIPopupList>();
		comp.Clear();
		// Competition names are read in the current language. Matches without a competition give
		// null, which OfType<string> drops, and Distinct keeps one popup entry per name.
		comp.items = Schedule.Select(x => x.competition?.name[LocalizationManager.CurrentLanguageCode]).OfType<string>().Distinct().ToList();
		comp.AddItem("All Games");
		// "All Games" is added after the names and then selected, so the popup ends on the entry
		// that shows every match.
		comp.value = "All Games";

		Loader.Visible(false);
	}

	IEnumerator PopulateSchedule(string selection)
	{
		DateTime current = DateTime.MinValue;
		// Sorting by start keeps Dates ascending. It also lets the divider checks compare each
		// match only with the date of the previous divider.
		Schedule = Schedule.OrderBy(match => match.start).ToList();

		// Only active children are destroyed, so any inactive child of the grid stays.
		foreach (Transform child in scheduleGrid.GetChildList())
		{
			if (child.gameObject.activeSelf)
			{
				NGUITools.Destroy(child);

			}
		}
		scheduleGrid.Reposition();

		// names counts dividers added so far. placeHeight is the next free y, moving down 45 after
		// a divider and 55 after a match: a divider at 0, its first match at -45, the next match
		// at -100.
		int names = 0;
		float placeHeight = 0;
		float topY = 0;


		Dates.Clear();
		todayDatesCount = -1;
		string lastDate = string.Empty;

		todayCentered = false;
		firstDivCentered = false;

		for (int i = 0; i < Schedule.Count; i++)
		{
			if ((Schedule[i].competition != null && selection == Schedule[i].competition.name[LocalizationManager.CurrentLanguageCode]) ||
				selection == "All Games")
			{
				// Dates gets one entry per day-and-month string, holding that day's first match's
				// full start time. The string has no year, so the same day in two years counts
				// once.
				if (lastDate != Schedule[i].start.ToString("dd/MM"))
				{
					Dates.Add(Schedule[i].start);
				}
				lastDate = Schedule[i].start.ToString("dd/MM");
			}
		}

		for (int i = 0; i < Dates.Count; i++)
		{
			// Comparing .Date ignores the time part, so a match at any hour today marks its entry
			// as today.
			if (Dates[i].Date == DateTime.Today)
			{
				todayDatesCount = i;
				print("date Exists in list and its at index: " + todayDatesCount);
			}
		}

		// -1 means today is not in the list, so it is added in its place.
		if (todayDatesCount == -1)
		{
			// Adding DateTime.Today and sorting keeps Dates ascending. With dates 03/05 and 09/05
			// and today 06/05, today lands at index 1, so populateDateBtns always has a valid
			// centre.
			Dates.Add(DateTime.Today);
			Dates.Sort();
			todayDatesCount = Dates.IndexOf(DateTime.Today);
			print("date WASNT in list and its at index: " + todayDatesCount);
		}

		populateDateBtns();

		for (int i = 0; i < Schedule.Count; i++)
		{
			if ((Schedule[i].competition != null && selection == Schedule[i].competition.name[LocalizationManager.CurrentLanguageCode]) ||
				selection == "All Games")
			{
				// The three branches split matches into before midnight today, any time today, and
				// later days. A match at exactly midnight today fails this test and is caught by
				// the second.
				if (Schedule[i].start < DateTime.Today)
				{
					// A new divider is added whenever the date changes.
					if (Schedule[i].start.Date != current.Date)
					{
						// A divider slides in from x 350 to its slot. The 0.3 second wait after
						// MoveFrom lets it settle before it can be centered.
						yield return new WaitForSeconds(0.1f);
						div = NGUITools.AddChild(scheduleGrid.gameObject, divider);
						NGUITools.SetActive(div, true);
						matchesScroll.ResetPosition();
						div.name = Schedule[i].start.ToString("dd/MM");
						div.GetComponentInChildren<UILabel>().text = Schedule[i].start.ToString("dd/MM");
						current = Schedule[i].start;
						names++;
						div.transform.localPosition = new Vector3(0, placeHeight, 0);
						topY = div.transform.localPosition.y;
						placeHeight -= 45;
						iTween.MoveFrom(div, iTween.Hash("y", topY, "x", 350, "time", 0.4f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true));
						yield return new WaitForSeconds(0.3f);
						if (!firstDivCentered)
						{
							// The centering component is enabled only for this one CenterOn call
							// and switched off straight after.
							matchesCenter.enabled = true;
							if (div != null)
							{
								matchesCenter.CenterOn(div.transform);
							}
							matchesCenter.enabled = false;
							firstDivCentered = true;
						}
					}
				}
				else if (Schedule[i].start.Date == DateTime.Today)
				{
					// current is set to DateTime.Today exactly, so only the first of today's
					// matches adds the "Today" divider. It is still named by date, so selectDate
					// can reach it from the date labels.
					if (current != DateTime.Today)
					{
						yield return new WaitForSeconds(0.1f);
						div = NGUITools.AddChild(scheduleGrid.gameObject, divider);
						NGUITools.SetActive(div, true);
						matchesScroll.ResetPosition();
						div.name = Schedule[i].start.ToString("dd/MM");
						div.GetComponentInChildren<UILabel>().text = "Today";
						current = DateTime.Today;
						names++;
						div.transform.localPosition = new Vector3(0, placeHeight, 0);
						topY = div.transform.localPosition.y;
						placeHeight -= 45;
						iTween.MoveFrom(div, iTween.Hash("y", topY, "x", 350, "time", 0.4f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true));
						yield return new WaitForSeconds(0.3f);
						if (!firstDivCentered)
						{
							matchesCenter.enabled = true;
							if (div != null)
							{
								matchesCenter.CenterOn(div.transform);
							}
							firstDivCentered = true;
							matchesCenter.enabled = false;
						}
						toCenter = div.transform;
						todayCentered = true;

					}
				}
				else if (Schedule[i].start > DateTime.Today)
				{
					if (Schedule[i].start.Date != current.Date)
					{
						yield return new WaitForSeconds(0.1f);
						div = NGUITools.AddChild(scheduleGrid.gameObject, divider);
						NGUITools.SetActive(div, true);
						matchesScroll.ResetPosition();
						div.name = Schedule[i].start.ToString("dd/MM");
						div.GetComponentInChildren<UILabel>().text = Schedule[i].start.ToString("dd/MM");
						current = Schedule[i].start;
						names++;
						div.transform.localPosition = new Vector3(0, placeHeight, 0);
						topY = div.transform.localPosition.y;
						placeHeight -= 45;
						iTween.MoveFrom(div, iTween.Hash("y", topY, "x", 350, "time", 0.4f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true));
						yield return new WaitForSeconds(0.3f);
						if (!firstDivCentered)
						{
							matchesCenter.enabled = true;
							if (div != null)
							{
								matchesCenter.CenterOn(div.transform);
							}
							firstDivCentered = true;
							matchesCenter.enabled = false;
						}
					}

				}


				matchGO = NGUITools.AddChild(scheduleGrid.gameObject, Match);
				matchGO.transform.localPosition = new Vector2(0, matchGO.transform.localPosition.y);
				// The row's name is the schedule index plus the dividers so far. For example, i =
				// 3 after two dividers gives "5". A numeric name never equals a "dd/MM" label.
				matchGO.name = (i + names).ToString();
				NGUITools.SetActive(matchGO, true);
				// binding homeimage and awayimage and time

				scrollMatchCtrl match_controller = matchGO.GetComponent<scrollMatchCtrl>();

				match_controller.match_id = Schedule[i]._id;

				print("Lets create a banner");
				// fill graphics for the corresponded competition
				if (Schedule[i].competition != null && Schedule[i].competition.graphics != null)
				{
					print("There is a graphics");
					if (Schedule[i].competition.graphics.ContainsKey("banner_strip"))
					{

						print("There is a bannerstrip: " + matchGO.transform.Find("Competition_banner").GetComponentInChildren<UITexture>());
						BedBugTools.loadImageOnUITextureAndResize(match_controller.competition_banner, Schedule[i].competition.graphics["banner_strip"], 128, 128, FadeInOnLoad, loadIn: true);
					}
				}

				if (Schedule[i].home_team != null)
					BedBugTools.loadImageOnUITextureAndResize(matchGO.transform.Find("Team1").GetComponentInChildren<UITexture>(), Schedule[i].home_team.logo, 128, 128, FadeInOnLoad, loadIn: true);
				BedBugTools.loadImageOnUITextureAndResize(matchGO.transform.Find("Team2").GetComponentInChildren<UITexture>(), Schedule[i].away_team.logo, 128, 128, FadeInOnLoad, loadIn: true);

				// The labels are used by position: [0] the score, [1] the minute, and [2] the
				// start time or status text.
				UILabel[] matchinfo = matchGO.transform.Find("centerMatchScore").GetComponentsInChildren<UILabel>();
				matchinfo[0].text = Schedule[i].home_score + "-" + Schedule[i].away_score;

				// started?
				if (Schedule[i].state == 0)
				{
					NGUITools.SetActive(matchinfo[0].gameObject, false);
					NGUITools.SetActive(matchinfo[1].gameObject, false);
					matchinfo[2].text = Schedule[i].start.ToString("HH:mm");
				}
				// HT?
				else if (Schedule[i].state == 2)
				{
					NGUITools.SetActive(matchinfo[0].gameObject, false);
					NGUITools.SetActive(matchinfo[1].gameObject, false);
					matchinfo[2].text = "HT";
				}
				// FT?
				else if (Schedule[i].state == 4)
				{
					NGUITools.SetActive(matchinfo[0].gameObject, false);
					NGUITools.SetActive(matchinfo[1].gameObject, false);
					matchinfo[2].text = "FT";
				}

				// Match in minutes
				else
				{
					matchinfo[1].text = Schedule[i].time.ToString() + "'"; 
				}

				// Team names are looked up under "short" first, then the current language code,
				// then "en", in that order.
				matchGO.transform.Find("nameteam1").GetComponentInChildren<UILabel>().text = BedBugTools.GetStringByOrder(new List<string>() { "short", LocalizationManager.CurrentLanguageCode, "en" }, Schedule[i].home_team?.name);
				matchGO.transform.Find("nameteam2").GetComponentInChildren<UILabel>().text = BedBugTools.GetStringByOrder(new List<string>() { "short", LocalizationManager.CurrentLanguageCode, "en" }, Schedule[i].away_team.name);


				matchGO.transform.localPosition = new Vector3(0, placeHeight, 0);
				topY = matchGO.transform.localPosition.y;
				// A row starts 90 below its slot and eases up into it. For example, a slot at -100
				// starts at -190.
				topY = topY - 90;
				placeHeight -= 55;
				iTween.MoveFrom(matchGO, iTween.Hash("y", topY, "time", 0.5f, "easetype", iTween.EaseType.easeOutCirc, "islocal", true));
				yield return new WaitForSeconds(0.1f);
			} 
		}
		// Today's divider is centered after every row is built, so the view ends on today even
		// after the first divider was centered.
		if (todayCentered == true)
		{
			matchesCenter.enabled = true;
			matchesCenter.CenterOn(toCenter);
			matchesCenter.enabled = false;
		}

	}

	/// <summary>
	/// Plays the texture's UITweener if it has one; otherwise the texture is shown at once with
	/// alpha 1. A null texture is ignored.
	/// </summary>
	void FadeInOnLoad(UITexture texture)
	{
		if (texture)
		{
			var tween = texture.GetComponent<UITweener>();
			if (tween)
			{
				tween.PlayForward();
			}
			else
			{
				texture.alpha = 1;
			}
		}
	}

	// Start Controller
	public void onTransitionInStart(viewData _viewdata = null)
	{
		GetSchedule();
	}

	public void onTransitionOutStart()
	{
		foreach (Transform child in scheduleGrid.GetChildList())
		{
			if (child.gameObject.activeSelf)
			{
				NGUITools.Destroy(child);
			}

		}
	}

	private void populateDateBtns()
	{
		// Dates always contains today by this point, so the centre index is valid. Each side shows
		// up to three neighbours and "-" past the ends. For example, at index 1 of 3: L1 =
		// Dates[0], L2 and L3 "-", R1 = Dates[2], R2 and R3 "-".
		dateCenter.text = Dates[todayDatesCount].ToString("dd/MM");
		// left1
		if (todayDatesCount - 1 >= 0)
		{
			datelabelL1.text = Dates[todayDatesCount - 1].ToString("dd/MM");
		}
		else
		{
			datelabelL1.text = "-";
		}
		// left2
		if (todayDatesCount - 2 >= 0)
		{
			datelabelL2.text = Dates[todayDatesCount - 2].ToString("dd/MM");
		}
		else
		{
			datelabelL2.text = "-";
		}
		// left3
		if (todayDatesCount - 3 >= 0)
		{
			datelabelL3.text = Dates[todayDatesCount - 3].ToString("dd/MM");
		}
		else
		{
			datelabelL3.text = "-";
		}

		// right1
		if (todayDatesCount + 1 < Dates.Count)
		{
			datelabelR1.text = Dates[todayDatesCount + 1].ToString("dd/MM");
		}
		else
		{
			datelabelR1.text = "-";
		}
		// right2
		if (todayDatesCount + 2 < Dates.Count)
		{
			datelabelR2.text = Dates[todayDatesCount + 2].ToString("dd/MM");
		}
		else
		{
			datelabelR2.text = "-";
		}
		// right3
		if (todayDatesCount + 3 < Dates.Count)
		{
			datelabelR3.text = Dates[todayDatesCount + 3].ToString("dd/MM");
		}
		else
		{
			datelabelR3.text = "-";
		}
	}

	public void selectDate(GameObject go)
	{
		// The label holds "dd/MM" or "-". Only dividers carry such names, so a "-" label centers
		// nothing.
		string dateToCenter = go.GetComponent<UILabel>().text;
		foreach (Transform child in matchesGrid)
		{
			matchesCenter.enabled = true;
			if (child.name == dateToCenter && matchesCenter != null && matchesCenter.enabled)
			{
				matchesCenter.CenterOn(child);
			}
			// resetCenterScript switches centering off one second later, so centering only happens
			// on request.
			StartCoroutine(resetCenterScript());
		}
	}

	IEnumerator resetCenterScript()
	{
		yield return new WaitForSeconds(1);
		matchesCenter.enabled = false;
	}
}
