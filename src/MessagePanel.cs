using System.Collections;
using UnityEngine;

/// <summary>
/// The app-wide message popup: a title, a text and an icon, hidden again after some seconds.
/// </summary>
public class MessagePanel : MonoBehaviour
{
    public static MessagePanel Instance;

    public GameObject panel;
    public UILabel title;
    public UILabel message;
    public UISprite icon;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Shows the message after the delay and hides it when the seconds are over; a newer message
    /// replaces the one showing.
    /// </summary>
    public void animMessage(string text, string heading, string iconName, float seconds = 5f, float delay = 0f)
    {
        StopAllCoroutines();
        StartCoroutine(show(text, heading, iconName, seconds, delay));
    }

    IEnumerator show(string text, string heading, string iconName, float seconds, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);
        title.text = heading;
        message.text = text;
        icon.spriteName = iconName;
        panel.SetActive(true);
        yield return new WaitForSeconds(seconds);
        panel.SetActive(false);
    }
}
