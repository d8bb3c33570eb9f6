/*
 * Toggles the spinner object through a static reference that the last awakened Loader sets.
 */
using UnityEngine;

/// <summary>
/// The app-wide loading spinner.
/// </summary>
public class Loader : MonoBehaviour
{
    public GameObject spinner;

    static Loader instance;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Needs a Loader to have woken first; until then instance is null.
    /// </summary>
    public static void Visible(bool visible)
    {
        instance.spinner.SetActive(visible);
    }
}
