/*
 * On submit, moves focus to the given input only if this object was the last one clicked, then
 * records that input's name as the last clicked.
 */
using UnityEngine;

public class NextOnSubmit : MonoBehaviour
{
    public static string lastClickedInput;

    public void OnClick()
    {
        lastClickedInput = gameObject.name;
    }

    public void onSubmit(UIInput go)
    {
        if (lastClickedInput != gameObject.name)
        {
            return;
        }

        go.isSelected = true;
        UICamera.hoveredObject = go.gameObject;

        lastClickedInput = go.name;
    }
}
