using UnityEngine;

/// <summary>
/// A user's level badge: the whole level as a number and the progress towards the next level as
/// the fill of a ring (3.4 shows "3" and a ring 40% full).
/// </summary>
public class level_widget_controller : MonoBehaviour
{
    public UILabel levelLabel;
    public UISprite progressFill;

    float _level;

    public float level
    {
        get { return _level; }
        set
        {
            _level = value;
            int whole = Mathf.FloorToInt(value);
            levelLabel.text = whole.ToString();
            progressFill.fillAmount = value - whole;
        }
    }
}
