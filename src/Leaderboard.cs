using System;
using System.Collections.Generic;

/// <summary>A leaderboard answer: the user's own row, the leaders and an optional sponsor.</summary>
public class Leaderboard
{
    public Leader user;
    public List<Leader> leaderboad = new List<Leader>();
    public Sponsor sponsor;

    public class Leader
    {
        public string _id;
        public string name;
        public string pic;
        public int rank;
        public int score;
        public float level;
    }
}

/// <summary>A sponsor of a leaderboard or a poll, shown as a banner.</summary>
public class Sponsor
{
    public string banner;
}

/// <summary>
/// One of the country's leaderboards (pools); it is posted back to ask for its leaders, with the
/// friends' ids when only friends are wanted.
/// </summary>
public class LeaderboardObject
{
    public string _id;
    public Dictionary<string, string> title;
    public Dictionary<string, string> info;
    public string status;
    public string roomtype;
    public DateTime starts;
    public DateTime ends;
    public List<string> friends;
}
