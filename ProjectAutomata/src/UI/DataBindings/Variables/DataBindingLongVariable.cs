/*
 * Closes the generic DataBindingVariable over long as a concrete class.
 */
using UnityEngine;

namespace UI.DataBindings.Variables{
	public class DataBindingLongVariable : DataBindingVariable<long>{
	}
}
