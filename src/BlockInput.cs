/*
 * Shows or hides one widget through a static reference to the most recently awakened instance.
 */
using UnityEngine;

public class BlockInput : MonoBehaviour
{
    public UIWidget utilWidget;
    public static BlockInput _instance;

	public BlockInput () {}

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Sets alpha to 1 or 0 and needs Awake to have run first.
    /// </summary>
    public static void set(bool visible)
    {
        if (visible)
            _instance.utilWidget.alpha = 1;
        else
            _instance.utilWidget.alpha = 0;
    }
}
