namespace GooglePlayGames.BasicApi
{
  /// <summary>
  /// PlayGames platform video capture mode.  File indicates that captures are being
  /// initiated from a file.  Stream indicates that captures are being initiated through
  /// streaming to another service.
  /// </summary>
  public enum VideoCaptureMode
  {
    /// <summary>
    /// Unknown video capture mode.
    /// </summary>
    Unknown = -1,
    /// <summary>
    /// File video capture mode.
    /// </summary>
    File = 0,
    /// <summary>
    /// Stream video capture mode.
    /// </summary>
    Stream = 1,
  }
}
