/*
 * Confirmation subview. When shown, it fills a localized template with the email carried in the
 * payload and plays its tweens; hiding also fades the modal widget, and it can hand over to the
 * parent's "Code" subview.
 */
using UnityEngine;

public class submittedSubViewController : SubView
{
    public UILabel modalResponseLabel;
    public GameObject modal;
    public UITweener[] showTweens;
    public submittedSubViewController()
    {
    }

    public override void show(viewData payload = null)
    {
        base.show(payload);

        string email = (string)payload.data;
        string template = I2.Loc.LocalizationManager.GetTermTranslation("_early_email_added", false);
        // Literal backslash-n sequences in the translation become real line breaks once the email
        // has been substituted.
        template = string.Format(template, email).Replace(@"\n", "\n");

        modalResponseLabel.text = template;
        foreach (var anim in showTweens)
        {
            anim.PlayForward();
        }
    }

    public override void hide()
    {
        base.hide();
        modal.GetComponent<UIWidget>().alpha = 0;
    }

    public void switchToCodeSubView()
    {
        _parentView.OpenSubView("Code");
    }

}
