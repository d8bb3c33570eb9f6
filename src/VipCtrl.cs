/*
 * Controls the VIP info panel. Each enable shows the purchase button to unpaid customers and the
 * OK button to paid ones. Start centers the carousel on the first slide. openSubscription sets
 * both the cancel and the completed callback of PaymentModule to closeVip before starting the
 * purchase, so the panel closes whatever the outcome. closeVip unregisters the Android back action
 * and deactivates the panel.
 */
using System.Collections;
using UnityEngine;

public class VipCtrl : MonoBehaviour
{
    public UICenterOnChild vipCenter;
    public Transform firstSlide;
    public GameObject purchaseUpgrade;
    public GameObject okButton;

    void OnEnable()
    {
        if (Main.isPaidCustomer())
        {
            purchaseUpgrade.SetActive(false);
            okButton.SetActive(true);
        }
        else
        {
            purchaseUpgrade.SetActive(true);
            okButton.SetActive(false);
        }
    }

    void Start()
    {
        StartCoroutine( centerDelay() );
    }

    public void centerOn(GameObject child) {
        vipCenter.CenterOn(child.transform);
    }

    public void centerOnFirst() {
        vipCenter.CenterOn(firstSlide);
    }

    /// <summary>
    /// Waits 0.1 seconds before centering so the carousel can lay out its children first.
    /// </summary>
    private IEnumerator centerDelay() {
        yield return new WaitForSeconds(0.1f);
        vipCenter.CenterOn(firstSlide);
    }

    public void closeVip()
    {
        Main.unRegisterAdnroidBackMethod();

        NGUITools.SetActive(gameObject, false);
    }

    public void openSubscription()
    {
        PaymentModule.purchaseCanceled = () =>
        {
            closeVip();
        };

        PaymentModule.purchaseCompleted = (product)=> {
            closeVip();
        };

        PaymentModule.purchase_out_of_match_feature();
    }
}
