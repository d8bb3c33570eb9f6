using System;
using System.Collections.Generic;

/// <summary>
/// One match of the schedule as the data server sends it (also a knockout round's match and a
/// profile's best match). State 0 is a match not begun; above 0 it runs, completed when over.
/// </summary>
public class ScheduledMatch
{
    public string _id;
    public Team home_team;
    public Team away_team;
    public Competition competition;
    public DateTime start;
    public int state;
    public int time;
    public bool completed;
    public int home_score;
    public int away_score;

    public class Team
    {
        public string id;
        public Dictionary<string, string> name;
        public string logo;
    }

    public class Competition
    {
        public Dictionary<string, string> name;
        public Dictionary<string, string> graphics;
    }
}

/// <summary>
/// Match states as numbers: a state from Played on has a score to show.
/// </summary>
public enum EventState : uint
{
    Pending = 0,
    Played = 1
}
