/*
 * Activates the Android info object each time this component is enabled.
 */
using UnityEngine;


public class CancelSubscriptionInfoController : MonoBehaviour 
{
	public GameObject iosInfo;
	public GameObject androidInfo;

	public CancelSubscriptionInfoController () {}

	private void OnEnable() 
	{
			androidInfo.SetActive(true);
	}
}
