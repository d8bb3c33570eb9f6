namespace GooglePlayGames.BasicApi
{
  /// <summary>
  /// Types of leaderboard time spans.  Used to indicate what subset of time a leaderboard is to
  /// consider when ranking scores.
  /// </summary>
  public enum LeaderboardTimeSpan
  {
    /// <summary>
    /// Scores uploaded since the beginning of the day, region based on the player's timezone.
    /// </summary>
    Daily = 1,

    /// <summary>
    /// Scores uploaded within the current week, based upon the start of the week logic defined
    /// by the locale of the player's device.
    /// </summary>
    Weekly = 2,

    /// <summary>
    /// All time scores.
    /// </summary>
    AllTime = 3,
  }
}
