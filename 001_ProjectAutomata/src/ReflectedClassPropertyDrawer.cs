using System;
using PortEx;
using UnityEngine;
using UnityEngine.UIElements;

using Object = System.Object;
using PortEx.ReferenceLinker;
using UnityEngine.Events;



namespace ProjectAutomata
{
	/// <summary>
	/// An empty class with no members.
	/// </summary>
	public class ReflectedClassPropertyDrawer 
	{
		
	}
}
