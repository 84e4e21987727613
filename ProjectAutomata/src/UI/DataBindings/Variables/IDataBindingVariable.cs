namespace UI.DataBindings.Variables
{
    /// <summary>
    /// Untyped access to a data binding variable's value, for callers that don't know its type.
    /// </summary>
    public interface IDataBindingVariable
    {
        void Set(object obj);

        object Get();
    }
}
