/*
 * Shows the localized match price each time it is enabled and forwards clicks to PaymentModule.
 */
using UnityEngine;

public class paymentUnlockMatchButton : MonoBehaviour {
	public UILabel priceText;
	
	public void OnEnable() {
		priceText.text = Main.match_price_localized_text;
	}
	
	public void click_button(){
		PaymentModule.user_clicked_unlock_match();
	}
}
