/*
 * Holds one wildcard's data on a Unity component: its ids, text, timing counts, condition maps,
 * point range, timestamps and an integer status. It has no behavior, and both dictionaries stay
 * null until assigned.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using BestHTTP;

public class Wildcard : MonoBehaviour {

	public string userid;
	public string gameid;
	public string text;

	public int minute;
	public int segment;
	public int activates_in = 0;
	public int duration = 0;
	public int timer = 0;

	public Dictionary<string, string> appear_conditions;
	public Dictionary<string, string> wind_conditions;

	public int points = 0;
	public int points_step = 0;

	public int minpoints = 0;
	public int maxpoints = 0;
	public DateTime created;
	public DateTime activated;
	public DateTime ended;
	public DateTime won;
	public int status = 0;

	public string linked_event;
		}
