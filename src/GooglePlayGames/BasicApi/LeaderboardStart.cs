namespace GooglePlayGames.BasicApi
{
  /// <summary>
  /// Types of leaderboard views.  Used to indicate whether the list returned should be
  /// centered around the player's score or represent the player's top ranked score in the
  /// leaderboard.
  /// </summary>
  public enum LeaderboardStart
  {
    /// <summary>
    /// Show the top ranked scores for this leaderboard.
    /// </summary>
    TopScores = 1,

    /// <summary>
    /// Show the player's score in the center of the leaderboard.
    /// </summary>
    PlayerCentered = 2,
  }
}
