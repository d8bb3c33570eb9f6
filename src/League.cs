using System.Collections.Generic;

/// <summary>
/// A league's standings: a flat table of teams, or groups and knockout rounds when staged.
/// </summary>
public class League
{
    public string competitionid;
    public Dictionary<string, string> name;
    public List<Standing> teams;
    public List<Group> groups = new List<Group>();
    public Knockouts knockouts = new Knockouts();

    public class Knockouts
    {
        public List<KnockoutRound> rounds = new List<KnockoutRound>();
    }
}

public class Group
{
    public Dictionary<string, string> name;
    public List<Standing> teams = new List<Standing>();
}

public class KnockoutRound
{
    public Dictionary<string, string> name;
    public List<ScheduledMatch> events = new List<ScheduledMatch>();
}

/// <summary>One team's row in a table.</summary>
public class Standing
{
    public string teamId;
    public Dictionary<string, string> teamName;
    public int rank;
    public int gamesPlayed;
    public int wins;
    public int ties;
    public int losses;
    public int goalsFor;
    public int goalsAgainst;
    public int points;
}
