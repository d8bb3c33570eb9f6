/*
 * Reports a free-ticket button click to the payment module.
 */
using UnityEngine;
using UnityEngine.UI;

public class paymentFreeTicketButton : MonoBehaviour {

	public void click_button () {

        PaymentModule.user_clicked_free_ticket();
	}	
}
