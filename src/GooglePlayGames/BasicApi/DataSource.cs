namespace GooglePlayGames.BasicApi
{
  /// <summary>
  /// Data source.
  /// </summary>
  public enum DataSource
  {
    /// <summary>
    /// Read from cache falling back to network if unavailable.
    /// </summary>
    ReadCacheOrNetwork = 0,

    /// <summary>
    /// Read from the network.
    /// </summary>
    ReadNetworkOnly = 1
  }
}
