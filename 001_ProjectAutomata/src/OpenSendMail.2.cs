using System.Diagnostics;
using UnityEngine;
namespace ProjectAutomata
{
	public class OpenSendMail : MonoBehaviour
	{
		public void OnOpenSendMail()
		{
			// Hands a mailto link to the operating system, which opens the default mail client.
			Process.Start("mailto:" + this.mail);
		}

		public string mail;
	}
}
