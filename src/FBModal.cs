using System;
using UnityEngine;

/// <summary>
/// Asks whether to connect with Facebook; the callback gets "yes" or "no".
/// </summary>
public class FBModal : MonoBehaviour
{
    public static FBModal Instance;

    public GameObject modal;
    public UILabel text;

    Action<string> callback;

    protected virtual void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Without a text the modal keeps its own.
    /// </summary>
    public void PopModal(Action<string> onAnswer, string question = null)
    {
        if (question != null)
            text.text = question;
        callback = onAnswer;
        modal.SetActive(true);
    }

    public void answer(string yesOrNo)
    {
        modal.SetActive(false);
        Action<string> reply = callback;
        callback = null;
        if (reply != null)
            reply(yesOrNo);
    }
}
