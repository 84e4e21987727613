namespace ProjectAutomata {
    using UnityEngine;

    /// <summary>
    /// Base for module-specific currency formatting; subclasses implement number formatting and tag
    /// replacement in text.
    /// </summary>
    public abstract class CurrencyFormatter : ScriptableObject {


        /// <summary>
        /// Takes an amount and returns a currency formatted amount text.
        /// </summary>
        public abstract string Format(float amount, CurrencyFormat format = CurrencyFormat.AUTO);

        /// <summary>
        /// Searches for currency tags in the given text and replaces them with the currency
        /// formatted versions, like "{currency:69} and nice" to "$69 and nice".
        /// </summary>
        /// <param name="text">The text to format.</param>
        /// <returns>The formatted text.</returns>
        public abstract string FormatText(string text, CurrencyFormat format = CurrencyFormat.AUTO);

        public string Format(Currency currency, CurrencyFormat format = CurrencyFormat.AUTO) => 
            Format(currency.amount, format);

        /// <summary>
        /// The double is narrowed to float before formatting, so very large amounts lose precision.
        /// </summary>
        public string Format(double amount, CurrencyFormat format = CurrencyFormat.AUTO) => 
            Format((float)amount, format);
    }
}
