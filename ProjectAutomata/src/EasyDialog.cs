/*
 * Shows a panel with a headline, a message and up to two buttons, and keeps one callback per
 * button. Open fills the texts, stores the handlers, shows or hides each button and activates the
 * panel. Each click method deactivates the panel and then runs its stored callback. The
 * DataBindingInvoker overload wraps its invokers in lambdas and passes them to the Action
 * overload.
 */
using System;
using TMPro;
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Reusable two-option dialog; an empty option text hides that button.
    /// </summary>
    public class EasyDialog : MonoBehaviour
    {
        [Header("UI References")]
        public TextMeshProUGUI headlineText;
        public TextMeshProUGUI messageText;
        public TextMeshProUGUI option1Text;
        public TextMeshProUGUI option2Text;
        public GameObject option1GameObject;
        public GameObject option2GameObject;

        /// <summary>
        /// Both handlers are replaced on every Open; a null handler makes that button only close
        /// the dialog.
        /// </summary>
        private Action option1Handler;
        private Action option2Handler;
        
        public void OnOption2Clicked()
        {
            // Hidden before the handler runs so a handler may call Open again without being closed
            // afterwards.
            gameObject.SetActive(false);
            option2Handler?.Invoke();
        }

        public void OnOption1Clicked()
        {
            gameObject.SetActive(false);
            option1Handler?.Invoke();
        }

        public void Open(string headline, string message, string option1Text, string option2Text = null, Action option1Handler = null,
            Action option2Handler = null)
        {
            headlineText.text = headline;
            messageText.text = message;
            this.option1Text.text = option1Text;
            this.option2Text.text = option2Text;
            this.option1Handler = option1Handler;
            this.option2Handler = option2Handler;
            // The GameObject references are checked first so an unassigned one is skipped. For
            // example, Open("Quit?", "Sure?", "Yes") leaves option2Text null, so the second button
            // is hidden.
            if (option1GameObject) option1GameObject.SetActive(!string.IsNullOrEmpty(option1Text));
            if (option2GameObject) option2GameObject.SetActive(!string.IsNullOrEmpty(option2Text));
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Wraps data-binding invokers so null invokers become no-ops when clicked.
        /// </summary>
        public void Open(string headline, string message, string option1Text, string option2Text, DataBindingInvoker option1Handler,
            DataBindingInvoker option2Handler)
        {
            // The lambdas are never null, so both click methods always call InvokeHandler, which
            // skips a null invoker.
            Open(headline, message, option1Text, option2Text, () => InvokeHandler(option1Handler), () => InvokeHandler(option2Handler));
        }

        private void InvokeHandler(DataBindingInvoker invoker)
        {
            if (invoker != null )
            {
                invoker.Invoke();
            }
        }
        
        public void Close()
        {
            // Stored handlers are not cleared here and stay until the next Open.
            gameObject.SetActive(false);
        }
    }
    
    
}
