/*
 * Formats currency amounts as text, with a symbol placed before or after the number as set on the
 * asset. Format turns AUTO into the game option, then produces LONG (a whole amount with thousands
 * separators) or SHORT (scaled to M or k with up to two decimals). FormatText finds {currency:N}
 * tags with a static compiled regex and replaces each one through Format. All number formatting
 * uses a fixed en-US culture, so separators don't follow the player's system locale.
 */
namespace ProjectAutomata {
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using UnityEngine;

    [CreateAssetMenu(
        menuName = "Rise of Industry/Default Currency Formatter")]
    public class DefaultCurrencyFormatter : CurrencyFormatter {
        private static readonly CultureInfo _formatCulture = new CultureInfo("en-US");

        [Serializable]
        public enum FormatType {
            Prefix,
            Suffix
        }

        [SerializeField]
        private FormatType _formatType;

        /// <summary>
        /// The symbol is spliced into custom numeric format strings, so characters such as 0, #, .
        /// or , in it would be read as format specifiers rather than printed.
        /// </summary>
        public string currencySymbol = "$";

        private static Regex _currencyRegex = new Regex(@"\{currency:([0-9]+)\}", RegexOptions.Compiled);
        private static MatchEvaluator _formatTextRegexEvaluator;
        private static CurrencyFormat _regexEvaluatorFormat;
	    
        public override string Format(float amount, CurrencyFormat format = CurrencyFormat.AUTO) {
            if(format == CurrencyFormat.AUTO) {
                format = GameOptions.currencyFormat;
            }

            string prefix = _formatType == FormatType.Prefix ? currencySymbol : "";
            string suffix = _formatType == FormatType.Suffix ? currencySymbol : "";

            switch(format) {
                default:
                    // Any format other than LONG or SHORT yields an empty string.
                    return string.Empty;
                case CurrencyFormat.LONG:
                    // The cast truncates toward zero, and the second format section writes
                    // negatives with a spaced minus. Example: 1234567.8 with a Prefix symbol of $
                    // gives $1,234,567, and -1500 gives - $1,500.
                    return ((long)amount).ToString($"{prefix}#,##0{suffix};- {prefix}#,##0{suffix}", _formatCulture);
                case CurrencyFormat.SHORT:
                    string fmt;
                    float amountDisplay;
                    float amountAbs = Mathf.Abs(amount);
                    float sign = Mathf.Sign(amount); // Will be 1 or -1
                    float millions = amountAbs * 1.0e-6f;
                    // Approximately lets a value a hair under one million, within float tolerance,
                    // use the M form instead of showing as k. Example: 2500000 gives millions 2.5
                    // and prints $2.5M, and -2500000 gets sign -1 and prints - $2.5M.
                    if(millions >= 1 || Mathf.Approximately(millions, 1)) {
                        fmt = "{" + $"0:{prefix}0.##;- {prefix}0.##" + "}" + $"M{suffix}";
                        amountDisplay = sign * millions;
                    } else {
                        float thousands = amountAbs * 1.0e-3f;
                        if(thousands >= 1 || Mathf.Approximately(thousands, 1)) {
                            // Example: 1500 prints $1.5k, and 1234 prints $1.23k because 0.##
                            // keeps at most two decimals.
                            fmt = "{" + $"0:{prefix}0.##;- {prefix}0.##" + "}" + $"k{suffix}";
                            amountDisplay = sign * thousands;
                        } else {
                            fmt = "{" + $"0:{prefix}0{suffix};- {prefix}0{suffix}" + "}";
                            // Below one thousand the amount is truncated to a whole number, so
                            // 42.7 prints $42.
                            amountDisplay = (long)amount;
                        }
                    }
                    return string.Format(_formatCulture, fmt, amountDisplay);
            }
        }

        public override string FormatText(string text, CurrencyFormat format = CurrencyFormat.AUTO) {
            // The evaluator delegate is cached in a static field so that a new one is not
            // allocated on each call. Because every instance shares that field, it is rebuilt
            // whenever it points at another formatter. The format reaches the evaluator through
            // the static _regexEvaluatorFormat, so it must be set before Replace runs.
            if(_formatTextRegexEvaluator == null || !ReferenceEquals(_formatTextRegexEvaluator.Target, this))
                _formatTextRegexEvaluator = FormatTextRegexEvaluator;

            _regexEvaluatorFormat = format;
            return _currencyRegex.Replace(text, _formatTextRegexEvaluator);
        }

        private string FormatTextRegexEvaluator(Match match) {
            // The pattern captures only digits, so tag amounts are non-negative integers; if
            // parsing fails, amount stays 0. Format resolves AUTO.
            float.TryParse(match.Groups[1].Value, out var amount);
            return Format(amount, _regexEvaluatorFormat);
        }
    }
}
