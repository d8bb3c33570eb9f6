/// <summary>
/// Static holder of string identifier constants; it currently holds one achievement identifier.
/// </summary>
public static class GPGSIds {
    public const string achievement_happy_player = "YOUR_ACHIEVEMENT_ID";
}
