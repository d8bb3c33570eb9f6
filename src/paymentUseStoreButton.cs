/*
 * Labels the store button once at start, then on each enable enables it and shows its shadow only
 * while Main.disable_store is false.
 */
using UnityEngine;

public class paymentUseStoreButton : MonoBehaviour {
	public UILabel ButtonText;
	public UIButton Button;
	public GameObject ButtonShadow;
	
	void Start() {
		if (ButtonText != null)
		{
            ButtonText.text = "GooglePlay";
		}
	}
	
	void OnEnable() {
		Button.isEnabled = !Main.disable_store;
		ButtonShadow.SetActive (!Main.disable_store);
	}
	
	public void click_button() {
		PaymentModule.user_clicked_payment_store ();
	}
}
