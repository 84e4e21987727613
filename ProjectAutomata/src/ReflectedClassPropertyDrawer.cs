/*
 * Declares an empty class with no members, adding no behaviour.
 */
using System;
using UnityEngine;

using Object = System.Object;
using UnityEngine.Events;



namespace ProjectAutomata
{
	public class ReflectedClassPropertyDrawer 
	{
		
	}
}
