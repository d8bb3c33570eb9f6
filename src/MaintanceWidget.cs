/*
 * Fills the heading and body labels, logs the heading, then makes the widget's game object
 * visible.
 */
using UnityEngine;

public class MaintanceWidget : MonoBehaviour {
    public UILabel MaintanceHeading;
    public UILabel MaintanceText;

    public void set(string heading, string text){
        Debug.Log (heading);
        MaintanceHeading.text = heading;
        MaintanceText.text = text;
        this.gameObject.SetActive (true);
    }
}
