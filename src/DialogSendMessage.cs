/*
 * Keeps the send button grayed and non-interactive until the email field holds an "@" and the
 * message field is non-empty. Each field's change handler recomputes its own validity flag and
 * then calls RefreshStatus, which is the only method that sets the button's material and
 * interactable state. Start clears both flags, so the button always begins disabled.
 */
using MyClasses;
using UnityEngine;
using UnityEngine.UI;

public class DialogSendMessage : BaseGameDialog
{
    public Toggle tgDORBETORUpdates;

    public Button btnSend;

    public InputField inputEmail;

    public InputField inputMessage;

    private Image btnSendImg;

    private bool isEmailValid;

    private bool isMessageValid;

    public override void OnOpen(string data)
    {
        base.OnOpen(data);
    }

    private void Start()
    {
        // RefreshStatus does nothing while this image is null, so field changes that arrive before
        // Start leave the button untouched.
        btnSendImg = btnSend.GetComponent<Image>();
        isEmailValid = false;
        isMessageValid = false;
        RefreshStatus();
    }

    private void RefreshStatus()
    {
        if (!(btnSendImg == null))
        {
            if (!isEmailValid || !isMessageValid)
            {
                // The grayscale material marks the button as disabled; the button needs both flags
                // true to become usable.
                btnSendImg.material = MyAssetManager.Get2DGrayScale();
                btnSend.interactable = false;
            }
            else
            {
                // A null material puts the image back on its default material.
                btnSendImg.material = null;
                btnSend.interactable = true;
            }
        }
    }

    public void OnBtnSendClicked()
    {
        // Sending closes the dialog with "true" as its close data, while the close button passes
        // BUTTON_ACTION_CLOSE, so whoever handles the close can tell the two apart.
        OnCloseClicked("true");
    }

    public void OnBtnCloseClicked()
    {
        OnCloseClicked(BUTTON_ACTION_CLOSE);
    }

    public void OnEmailFieldChange(string value)
    {
        if (inputEmail)
        {
            // Only an "@" is checked: "a@" counts as valid and "abc" does not.
            if (inputEmail.text.Equals(string.Empty) || inputEmail.text.Equals(string.Empty) || !inputEmail.text.Contains("@"))
            {
                isEmailValid = false;
            }
            else
            {
                isEmailValid = true;
            }
            RefreshStatus();
        }
    }

    public void OnMessageFieldChange(string value)
    {
        if (inputMessage)
        {
            if (inputMessage.text.Equals(string.Empty) || inputMessage.text.Equals(string.Empty))
            {
                isMessageValid = false;
            }
            else
            {
                isMessageValid = true;
            }
            RefreshStatus();
        }
    }
}
