namespace GooglePlayGames.BasicApi
{
  /// <summary>
  /// Types of leaderboard collections. Indicates which subset of the player base is being
  /// considered when displaying the leaderboard.
  /// </summary>
  public enum LeaderboardCollection
  {
    /// <summary>
    /// This leaderboard contains all available scores from the global player base.
    /// </summary>
    Public = 1,

    /// <summary>
    /// This leaderboard contains only the player's scores and those of the player's
    /// friends.
    /// </summary>
    Social = 2,
  }
}
