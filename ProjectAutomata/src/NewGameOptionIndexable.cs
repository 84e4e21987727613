using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// Base class for options which store a list of values and can switch between them by index.
    /// The default behavior is to interpret the options in object format.
    /// </summary>
    public abstract class NewGameOptionIndexable : NewGameOption, INewGameOptionIndexable
    {
        /// <summary>
        /// List of value display names. The order/size of this array should match the implementation specific. list of values.
        /// </summary>
        public string[] valueNames;

		/// <summary>
		/// Read-only view of the serialized field; FormerlySerializedAs keeps assets saved under
		/// the old name.
		/// </summary>
		public int initialValueIndex
		{
			get
			{
				return _initialValueIndex;
			}
		}

		[FormerlySerializedAs("initialValueIndex")]
		public int _initialValueIndex;

        public abstract object GetObjectValue( int index );

        public virtual IEnumerable<string> GetValueNames()
        {
            return valueNames;
        }
    }
    
    /// <summary>
    /// Adds type conversion to NewGameOptionIndexable.
    /// </summary>
    public abstract class NewGameOptionIndexable<T> : NewGameOptionIndexable, INewGameOptionIndexable<T>
    {
        /// <summary>
        /// The list of values that this option stores.
        /// </summary>
        public T[] values;

        public override object GetObjectValue(int index)
        {
            return GetValue( index );
        }

        /// <summary>
        /// An out-of-range index is logged and then clamped, so -1 returns the first value and
        /// Length returns the last; an empty array still throws.
        /// </summary>
        public virtual T GetValue( int index )
        {
            if( index >= values.Length || index < 0 )
            {
                Debug.LogError( "Value index is out of bounds." );
            }
            return values[ Mathf.Clamp( index, 0, values.Length-1 ) ];
        }
    }
}
