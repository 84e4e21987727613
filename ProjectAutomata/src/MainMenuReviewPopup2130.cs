/*
 * Adds nothing to MainMenuReviewPopup and is configured through its inspector fields.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class MainMenuReviewPopup2130 : MainMenuReviewPopup
	{

	}
}
