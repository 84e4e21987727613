/*
 * Closes the generic DataBindingVariable over UnityEngine.Object as a concrete class.
 */
using System;
using UnityEngine;

namespace UI.DataBindings.Variables{
	public class DataBindingUnityObjectVariable : DataBindingVariable<UnityEngine.Object>{
	}
}
