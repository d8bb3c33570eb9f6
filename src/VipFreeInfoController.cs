using UnityEngine;

public class VipFreeInfoController : MonoBehaviour {

    // is the info panel shown in this session
    public bool HasShownThisSession = false;

    // The parent gameobject of the vip info panel.
    public GameObject vipInfoGameObject;

    // Static instance used to open the panel
    private static VipFreeInfoController _instance;

    // Use this for initialization
    public void Awake( )
    {
        _instance = this;
    }

    public static void Open( )
    {
        // Shown at most once per session and not at all while the DoNotShowVipFree key exists; its
        // stored value is never read.
        if((!PlayerPrefs.HasKey("DoNotShowVipFree")) && !_instance.HasShownThisSession)
        {
            _instance.vipInfoGameObject.SetActive( true );
            _instance.HasShownThisSession = true;
        }
    }

    public void Close( )
    {
        vipInfoGameObject.SetActive( false );
    }

    /// <summary>
    /// Sets wether the panel will be shown after close.
    /// </summary>
    /// <param name="value">True do not show again.</param>
    public void doNotShowAgain( bool value )
    {
        // Only the key's presence matters; unchecking deletes it so the panel can show again in a
        // later session.
        if( value )
        {
            PlayerPrefs.SetInt( "DoNotShowVipFree", 1 );
        }
        else
        {
            PlayerPrefs.DeleteKey("DoNotShowVipFree");
        }
    }
}
