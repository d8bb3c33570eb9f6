/// <summary>
/// Asks whether to share on Facebook; the callback gets "yes" or "no".
/// </summary>
public class FBShare : FBModal
{
    public static new FBShare Instance;

    protected override void Awake()
    {
        Instance = this;
    }
}
