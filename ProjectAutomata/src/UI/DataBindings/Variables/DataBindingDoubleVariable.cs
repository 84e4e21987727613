/*
 * Closes the generic DataBindingVariable over double as a concrete class.
 */
using UnityEngine;

namespace UI.DataBindings.Variables{
	public class DataBindingDoubleVariable : DataBindingVariable<double>{
	}
}
