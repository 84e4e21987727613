/*
 * Closes the generic DataBindingVariable over int as a concrete class.
 */
using UnityEngine;

namespace UI.DataBindings.Variables{
	public class DataBindingIntVariable : DataBindingVariable<int>{
	}
}
