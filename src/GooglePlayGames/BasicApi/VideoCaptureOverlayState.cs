namespace GooglePlayGames.BasicApi
{
  /// <summary>
  /// Play Games platform Video capture overlay capture state.
  /// </summary>
  public enum VideoCaptureOverlayState
  {
    /// <summary>
    /// Unknown capture overlay state.
    /// </summary>
    Unknown = -1,

    /// <summary>
    /// The overlay was shown.
    /// </summary>
    Shown = 1,

    /// <summary>
    /// The capture was started.
    /// </summary>
    Started = 2,

    /// <summary>
    /// The capture was stopped.
    /// </summary>
    Stopped = 3,

    /// <summary>
    /// The overlay was dismissed
    /// </summary>
    Dismissed = 4
  }
}
