/*
 * Closes DataBindingVariable over float; Add increases the inherited value.
 */
using UnityEngine;

namespace UI.DataBindings.Variables{
	public class DataBindingFloatVariable : DataBindingVariable<float>{
		public void Add(float val){
			value += val;
		}
	}
}
