using System.Collections;
using UnityEngine;

/// <summary>
/// The coach's tip bubble. A tip with a key is shown once; the key is remembered across runs.
/// </summary>
public class Coach : MonoBehaviour
{
    public GameObject bubble;
    public UILabel tip;
    public UILabel heading;

    static Coach instance;
    bool closeOnTap;

    void Awake()
    {
        instance = this;
    }

    public static void coachMessage(string message, float fontSize = 27f, float seconds = 4f, float delay = 1.5f, bool closeOnTap = true, string key = null, string title = "")
    {
        if (!string.IsNullOrEmpty(key))
        {
            if (PlayerPrefs.HasKey("coach_" + key))
                return;
            PlayerPrefs.SetInt("coach_" + key, 1);
        }
        instance.closeOnTap = closeOnTap;
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.show(message, (int)fontSize, seconds, delay, title));
    }

    IEnumerator show(string message, int fontSize, float seconds, float delay, string title)
    {
        yield return new WaitForSeconds(delay);
        tip.fontSize = fontSize;
        tip.text = message;
        heading.text = title;
        bubble.SetActive(true);
        yield return new WaitForSeconds(seconds);
        bubble.SetActive(false);
    }

    /// <summary>
    /// A tap on the bubble closes a tip that allows it.
    /// </summary>
    void OnClick()
    {
        if (closeOnTap)
        {
            StopAllCoroutines();
            bubble.SetActive(false);
        }
    }
}
