/*
 * Button component that forwards its click to a configurable UnityEvent and can show or hide an
 * attached loader object.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActionButton : MonoBehaviour
{
    public UnityEvent onClick;
    public GameObject Loader;

    public void OnClick()
    {
        if (onClick != null)
            onClick.Invoke();
    }

    public void SetLoader(bool status)
    {
        Loader.SetActive(status);
    }
}
