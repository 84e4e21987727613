/*
 * Wraps a float currency amount and hands its string conversion to a CurrencyFormatter. Every
 * overload ends on the float path, which replaces AUTO with the player's
 * GameOptions.currencyFormat. When no formatter is passed, it uses the current game module's
 * formatter, and if that is also null it returns the raw number or text unchanged.
 */
namespace ProjectAutomata {
	using System.Runtime.CompilerServices;
	using UnityEngine;

	/// <summary>
	/// Represents the in-game currency
	/// </summary>
	public struct Currency {
		
        public readonly float amount;

		public Currency(float amount) {
            this.amount = amount;
        }
		
		public string ToString(CurrencyFormat format) => ToString(this, format, null);

		public override string ToString() => ToString(CurrencyFormat.AUTO);

        public static string ToString(Currency currency, CurrencyFormat format = CurrencyFormat.AUTO, CurrencyFormatter formatter = null) {
			return ToString(currency.amount, format, formatter);
		}
		
		public static string ToString(double amount, CurrencyFormat format = CurrencyFormat.AUTO, CurrencyFormatter formatter = null) {
			return ToString((float)amount, format, formatter);
		}


        /// <summary>
        /// A double amount has already been narrowed to float by this point, so large values lose
        /// precision. The format is resolved here, so the formatter never receives AUTO from this
        /// path.
        /// </summary>
        public static string ToString(float amount, CurrencyFormat format = CurrencyFormat.AUTO,
            CurrencyFormatter formatter = null)
        {
            if (format == CurrencyFormat.AUTO)
            {
                format = GameOptions.currencyFormat;
            }

            GetDefaultFormatterIfNull(ref formatter);

            return formatter?.Format(amount, format) ?? amount.ToString();
		}

		/// <summary>
		/// Unlike ToString, the format is passed on unresolved, so resolving AUTO is left to the
		/// formatter.
		/// </summary>
		public static string FormatText(string text, CurrencyFormat format = CurrencyFormat.AUTO, CurrencyFormatter formatter = null) {
            GetDefaultFormatterIfNull(ref formatter);

			return formatter?.FormatText(text, format) ?? text;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void GetDefaultFormatterIfNull(ref CurrencyFormatter formatter) {
			if(formatter == null)
				formatter = GameModuleRepository.instance.currentModule.currencyFormatter;
		}
	}
}
