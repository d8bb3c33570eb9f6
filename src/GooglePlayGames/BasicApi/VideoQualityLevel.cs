namespace GooglePlayGames.BasicApi
{
  /// <summary>
  /// PlayGames platform video capture quality level.
  /// </summary>
  public enum VideoQualityLevel
  {
    /// <summary>
    /// Unknown video capture quality level.
    /// </summary>
    Unknown = -1,
    /// <summary>
    /// SD video capture quality level.
    /// </summary>
    SD = 0,
    /// <summary>
    /// HD video capture quality level.
    /// </summary>
    HD = 1,
    /// <summary>
    /// XHD video capture quality level.
    /// </summary>
    XHD = 2,
    /// <summary>
    /// Full HD video capture quality level.
    /// </summary>
    FullHD = 3
  }
}
