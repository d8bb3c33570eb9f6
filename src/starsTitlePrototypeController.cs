/*
 * Shows one title row: its text, date and icon sprite.
 */
using I2.Loc;
using UnityEngine;

public class starsTitlePrototypeController : MonoBehaviour {

    public UILabel textLabel;
    public UISprite iconSprite;
    public UILabel dateLabel;

    public void set(string text, string sprite, string date)
    {
        textLabel.text = text;
        dateLabel.text = date;
        iconSprite.spriteName = sprite;
    }

    /// <summary>
    /// Localises the text and applies the RTL fix; iconUrl is used directly as the sprite name, and
    /// the date string is shown unchanged.
    /// </summary>
    internal void set(StarTitle st)
    {
        textLabel.text = LocalizationManager.FixRTL_IfNeeded(st.text.GetStringByLocPrefs(), 0, true);
        dateLabel.text = st.date;
        iconSprite.spriteName = st.iconUrl;
    }
}
