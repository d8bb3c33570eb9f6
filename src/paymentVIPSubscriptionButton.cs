/*
 * Shows the VIP subscription price through a localized format string and forwards clicks to
 * PaymentModule.
 */
using UnityEngine;
using I2.Loc;

public class paymentVIPSubscriptionButton : MonoBehaviour {
	public UILabel priceText;
	
	public void OnEnable() {
        string format = LocalizationManager.GetTermTranslation("vip_price_android");
        // Literal backslash-n sequences in the translation become real line breaks before the
        // price fills the placeholder.
        priceText.text = string.Format(format.Replace("\\n", "\n"), Main.vip_subscription_price_localized_text);
	}
	
	public void click_button(){
		PaymentModule.user_clicked_purchase_vip();
	}
}
