/*
 * Keeps one object from an array active, chosen by index.
 */
using UnityEngine;

public class ButtonStates : MonoBehaviour
{
	public GameObject[] states;

	public ButtonStates () {}

    /// <summary>
    /// Every state is hidden first, so only the indexed one stays active.
    /// </summary>
    public void setState(int state){
        foreach (GameObject g in states)
        {
            g.SetActive(false);
        }
        states[state].SetActive(true);
    }
}
