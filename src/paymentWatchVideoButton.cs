/*
 * Forwards button clicks to PaymentModule's watch-video handler.
 */
using UnityEngine;

public class paymentWatchVideoButton : MonoBehaviour {
	
	public void click_button(){
		PaymentModule.user_clicked_watch_video();
	}
}
