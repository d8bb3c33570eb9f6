using System.Collections;
using UnityEngine;

/// <summary>
/// A blocking panel that tells what a long process (a payment, a validation) is doing and how it ended.
/// </summary>
public class InformationLoader : MonoBehaviour
{
    public GameObject panel;
    public UILabel info;
    public GameObject processing;
    public GameObject success;

    static InformationLoader instance;

    void Awake()
    {
        instance = this;
    }

    public static void showWith(string text)
    {
        show(text, true, false);
    }

    public static void showProcess(string text)
    {
        show(text, true, false);
    }

    /// <summary>
    /// The process ended well: the text with the success mark, closed after the seconds.
    /// </summary>
    public static void showSuccess(string text, bool hide = true, float seconds = 3f)
    {
        show(text, false, true);
        if (hide)
            instance.StartCoroutine(instance.hideAfter(seconds));
    }

    /// <summary>
    /// The process ended without success: the text alone, closed after the seconds.
    /// </summary>
    public static void stopProcess(string text, bool hide = true, float seconds = 3f)
    {
        show(text, false, false);
        if (hide)
            instance.StartCoroutine(instance.hideAfter(seconds));
    }

    static void show(string text, bool inProcess, bool succeeded)
    {
        instance.StopAllCoroutines();
        instance.info.text = text;
        instance.processing.SetActive(inProcess);
        instance.success.SetActive(succeeded);
        instance.panel.SetActive(true);
    }

    IEnumerator hideAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        panel.SetActive(false);
    }
}
