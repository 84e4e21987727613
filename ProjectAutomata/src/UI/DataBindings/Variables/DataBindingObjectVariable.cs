/*
 * Closes the generic DataBindingVariable over object as a concrete class.
 */
using UnityEngine;

namespace UI.DataBindings.Variables{
	public class DataBindingObjectVariable : DataBindingVariable<object>{
	}
}
