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

public class Achievement
{
    public string icon;
    public Dictionary<string, string> title;
    public Dictionary<string, string> text;
    public int has;
    public int total;
}
