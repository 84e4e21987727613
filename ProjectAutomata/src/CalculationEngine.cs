/*
 * Builds formula expressions with the Jace library, adding three extra functions. Formula compiles
 * its expression text through the lazily created shared instance.
 */
using System.Globalization;


namespace ProjectAutomata
{
    public class CalculationEngine : Jace.CalculationEngine
    {
        private static CalculationEngine _instance;

        /// <summary>
        /// Invariant culture fixes '.' as the decimal separator in formula text, whatever the
        /// machine's locale.
        /// </summary>
        public CalculationEngine() : base(CultureInfo.InvariantCulture)
        {
            AddCustomFunctions();
        }

        public static CalculationEngine instance => _instance ?? (_instance = new CalculationEngine());

        protected virtual void AddCustomFunctions()
        {
            AddFunction("ceil", System.Math.Ceiling);
            // Math.Round's default midpoint rule rounds halves to even: round(2.5) is 2 and
            // round(3.5) is 4.
            AddFunction("round", System.Math.Round);
            AddFunction("sign", Sign);
        }

        /// <summary>
        /// Math.Sign returns an int, so this wrapper gives sign a double-to-double form; sign(-2.5)
        /// yields -1.0.
        /// </summary>
        private double Sign(double x)
        {
            return System.Math.Sign(x);
        }
    }
}
