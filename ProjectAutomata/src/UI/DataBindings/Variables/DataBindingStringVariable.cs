/*
 * Closes the generic DataBindingVariable over string as a concrete class.
 */
using UnityEngine;

namespace UI.DataBindings.Variables{
	public class DataBindingStringVariable : DataBindingVariable<string>{
	}
}
