using UI.DataBindings.Variables;

/// <summary>
/// A handy collection of useful shorthands for creating simple, responsive, datacentric interfaces.
/// </summary>

namespace UI.DataBindings
{
    /// <summary>
    /// String variable for input fields: stores the edited text, then runs the optional invoker.
    /// </summary>
    public class DataBindingInputFieldHelper : DataBindingVariable<string>
    {
        public DataBindingInvoker invoker;

        /// <summary>
        /// Helper method to directly use with Unity UI events
        /// </summary>
        /// <param name="inputFieldString"></param>
        public void OnInputFieldEndEdit(string inputFieldString)
        {
            // The value is set before invoking, so the invoker's arguments read the new text.
            Set(inputFieldString);
            invoker?.Invoke();
        }
    }
}
