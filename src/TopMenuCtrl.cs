/*
 * Top bar handler that forwards back and settings presses to Main, passes the popup's chosen value
 * to the View on its parent, and cycles the flag sprite through the languages set up in Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopMenuCtrl : MonoBehaviour
{
    private View parentView;
    public UISprite flag; // on press changes between enfalgSprite and arflagSprite

    private int flagCount;

    public Dictionary<string, string> languageStrings = new Dictionary<string, string>();

    public List<string> languages = new List<string>();

    private void Start()
    {
        languageStrings.Add("en", "englishFlag");
        languageStrings.Add("uae", "arabiaFlag");

        languages.Add("en");
        languages.Add("uae");
    }

    public void goBack()
    {
        Main.Instance.goBack();
    }

    public void openSettings()
    {
        Main.Instance.openView("settings");
    }

    public delegate void popSelect(string selection);

    public static event popSelect pickedSelection;

    public void selectionChanged()
    {
        if (parentView == null)
        {
            // The parent's View is looked up on the first change and then reused.
            parentView = transform.parent.gameObject.GetComponent<View>();
        }
        parentView.selectionChanged(UIPopupList.current.value);
    }

    private void onTransitionInStart(viewData _viewData = null)
    {
    }

    private void onTransitionOutStart()
    {
    }

    public void changeFlag()
    {
        // Moves to the next language and wraps to 0 at the end. Starting from 0, a press shows
        // "arabiaFlag" and the next press shows "englishFlag" again.
        flagCount++;
        if (flagCount >= languages.Count)
            flagCount = 0;
        flag.spriteName = languageStrings[languages[flagCount]];
    }
}
