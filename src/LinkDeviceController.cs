using UnityEngine;

/// <summary>
/// Settings' link device panel: shows the code that signs this account in on another device (the
/// account's login token, which the users server takes in place of a name and password).
/// </summary>
public class LinkDeviceController : MonoBehaviour
{
    public GameObject panel;
    public UILabel codeLabel;

    public void openLinkDeviceSystem()
    {
        codeLabel.text = Main.AppUser != null ? Main.AppUser.token : string.Empty;
        NGUITools.SetActive(panel, true);
    }
}
