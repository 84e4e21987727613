/*
 * A loan template asset: type, title, icon, default terms, grace months before the first payment,
 * and whether the borrower receives the principal.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New Loan Info", menuName = "Rise of Industry/Loan Info")]
	public class LoanInfo : ScriptableObject
	{
		public LoanType type;
		public string title;
		public SVGAsset icon;
		public float amount;
		public float apr;
		public int duration;
		public int firstPaymentAfter;

		public bool actorReceivesMoney = true;
	}
}
