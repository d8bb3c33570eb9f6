/*
 * On each enable, treats the app user as VIP only when a subscription exists with state 1. It then
 * activates every ToActivate object and deactivates every ToDeactivate object, or the reverse for
 * non-VIP users.
 */
using System.Collections.Generic;
using UnityEngine;

public class VIPCheckToggle : MonoBehaviour {

    public List<GameObject> ToActivate;
    public List<GameObject> ToDeactivate;

	public void OnEnable( )
    {
        var AmVip = false;

        if (Main.AppUser.subscription != null && Main.AppUser.subscription.state == 1)
        {
            AmVip = true;
        }

        foreach( var go in ToActivate)
        {
            go.SetActive(AmVip);
        }

        foreach ( var go in ToDeactivate)
        {
            go.SetActive(!AmVip);
        }
    }
}
