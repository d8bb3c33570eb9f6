using System;
using UnityEngine;
using I2.Loc;

/// <summary>
/// A question with two answers. The callback gets the chosen answer's id, or "cancel" when dismissed.
/// </summary>
public class QuestionModalController : MonoBehaviour
{
    public GameObject modal;
    public UILabel header;
    public UILabel info;
    public UILabel question;
    public UILabel answer1;
    public UILabel answer2;

    static QuestionModalController instance;
    string answer1Id;
    string answer2Id;
    Action<string> callback;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The header and info are localization terms; the question and answers are shown as given.
    /// </summary>
    public static void Ask(string headerTerm, string infoTerm, string text, string id1, string text1, string id2, string text2, Action<string> onAnswer)
    {
        instance.header.text = LocalizationManager.GetTermTranslation(headerTerm);
        instance.info.text = LocalizationManager.GetTermTranslation(infoTerm);
        instance.question.text = text;
        instance.answer1.text = text1;
        instance.answer2.text = text2;
        instance.answer1Id = id1;
        instance.answer2Id = id2;
        instance.callback = onAnswer;
        instance.modal.SetActive(true);
    }

    /// <summary>
    /// 1 or 2 picks that answer; anything else dismisses.
    /// </summary>
    public void choose(int answer)
    {
        modal.SetActive(false);
        Action<string> reply = callback;
        callback = null;
        if (reply != null)
            reply(answer == 1 ? answer1Id : answer == 2 ? answer2Id : "cancel");
    }

    public void dismiss()
    {
        choose(0);
    }
}
