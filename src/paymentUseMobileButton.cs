/*
 * Each time it is enabled, disables the mobile payment button and hides its shadow, although
 * clicks still forward to PaymentModule.
 */
using UnityEngine;

public class paymentUseMobileButton : MonoBehaviour {
	public UIButton thisButton;
	public GameObject thisButtonShadow;
	
	void OnEnable() {
		thisButton.isEnabled = false;
		thisButtonShadow.SetActive (false);
		Debug.Log ("Info: Mobile payment has been disabled");
	}
	
	public void click_button(){
		PaymentModule.user_clicked_payment_mobile();
	}
}
