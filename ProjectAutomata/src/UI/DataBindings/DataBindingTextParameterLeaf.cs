/*
 * Carries a named bound value for the parameterized text and tooltip leaves; it updates nothing
 * itself.
 */
using ProjectAutomata;
using UnityEngine;

namespace UI.DataBindings{
	[AddComponentMenu("DataBindings/Leafs/Text Parameter Leaf")]
	public class DataBindingTextParameterLeaf : DataBindingLeaf{
		public string parameterName;

		protected override void UpdateLeaf(){
		}
	}
}
