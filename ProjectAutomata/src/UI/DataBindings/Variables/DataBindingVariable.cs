/*
 * Holds a named value of type T as a data binding that targets itself, with Set and Get giving
 * untyped access through IDataBindingVariable.
 */
using System;
using UI.DataBindings;

namespace UI.DataBindings.Variables
{
    public class DataBindingVariable<T> : DataBinding, IDataBindingVariable
    {
        public string variableName;

        public T value;

        public override string dataBindingName { get { return "DB Variable " + variableName; } }

        public override SerializableType targetType
        {
            get
            {
                return ReflectionSerializableCache<Type, SerializableType>.Get(typeof(DataBindingVariable<T>));
            }
        }

        protected override object targetObject { get { return this; } }

        public virtual void SetValue(T value) { this.value = value; }
        /// <summary>
        /// Casts the object to T, so an object of any other type throws InvalidCastException.
        /// </summary>
        public virtual void Set(object obj) { value = (T)obj; }

        public virtual object Get() { return value; }
    }
}
