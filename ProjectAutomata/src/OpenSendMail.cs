/*
 * Starts the system handler for a mailto link to mail.
 */
using ProjectAutomata;
using UnityEngine;

public class OpenSendMail : MonoBehaviour
{
    public string mail;

    public void OnOpenSendMail()
    {
        System.Diagnostics.Process.Start("mailto:" + mail);
    }
}
