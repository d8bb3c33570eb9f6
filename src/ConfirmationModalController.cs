using System;
using UnityEngine;

/// <summary>
/// A yes/no modal. The callback gets the chosen button's id ("Btn1", "Btn2"), or "cancel" when dismissed.
/// </summary>
public class ConfirmationModalController : MonoBehaviour
{
    public GameObject modal;
    public UILabel title;
    public UILabel text;
    public UILabel btn1Label;
    public UILabel btn2Label;

    static ConfirmationModalController instance;
    Action<string> callback;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Null button texts keep the buttons' own labels.
    /// </summary>
    public static void Confirm(string question, string heading, string btn1Text, string btn2Text, Action<string> onAnswer)
    {
        instance.text.text = question;
        instance.title.text = heading;
        if (btn1Text != null) instance.btn1Label.text = btn1Text;
        if (btn2Text != null) instance.btn2Label.text = btn2Text;
        instance.callback = onAnswer;
        instance.modal.SetActive(true);
    }

    public void choose(string option)
    {
        modal.SetActive(false);
        Action<string> answer = callback;
        callback = null;
        if (answer != null)
            answer(option);
    }

    public void dismiss()
    {
        choose("cancel");
    }
}
