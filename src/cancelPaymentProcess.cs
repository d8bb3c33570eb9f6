/*
 * Passes a button click on to PaymentModule's static cancelPaymentProcess.
 */
using UnityEngine;
using I2.Loc;

public class cancelPaymentProcess : MonoBehaviour
{
	public cancelPaymentProcess () {}

	public void click_button ()
	{
		PaymentModule.cancelPaymentProcess ();
	}
}
