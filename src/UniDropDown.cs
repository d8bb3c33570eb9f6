using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dropdown of text options. OnSelect is raised with the option the user picks.
/// </summary>
public class UniDropDown : MonoBehaviour
{
    public UILabel selectedLabel;
    public List<string> options = new List<string>();
    public string selected;

    public event Action<string> OnSelect;

    public void UpdateOptions(List<string> newOptions)
    {
        options = new List<string>(newOptions);
    }

    /// <summary>
    /// Shows the option as chosen without raising OnSelect.
    /// </summary>
    public void setSelected(string option)
    {
        selected = option;
        selectedLabel.text = option;
    }

    /// <summary>
    /// The user's pick: one of the options, by its text.
    /// </summary>
    public void choose(string option)
    {
        if (!options.Contains(option))
            return;
        setSelected(option);
        if (OnSelect != null)
            OnSelect(option);
    }
}
