using System.Collections.Generic;

/// <summary>
/// A user's profile as the users server's stats answer gives it: the user, the success rates, the
/// points of the last matches and the points per game.
/// </summary>
public class ProfileStats
{
    public User user;
    public SuccessRates all;
    public int[] lastmatches;
    public double pointsPerGame;

    public class SuccessRates
    {
        public double successPercent;
        public double overallSuccessPercent;
        public double instantSuccessPercent;
    }
}

/// <summary>A user's best rank and best score, each with the match it was made in.</summary>
public class RankingStats
{
    public int bestRank;
    public ScheduledMatch bestRankMatch;
    public int bestScore;
    public ScheduledMatch bestScoreMatch;
}

public class Achievement
{
    public string icon;
    public Dictionary<string, string> title;
    public Dictionary<string, string> text;
    public int has;
    public int total;
}
