/*
 * When the world becomes ready and dumpToLog is set, writes the current game module, tutorial
 * state, scenario and assistant flag to the Unity log. It then dumps every public instance field
 * of the world and difficulty parameter objects. Each dump is built in one StringBuilder and
 * logged as a single multi-line entry framed by start and end markers.
 */
using System;
using System.Text;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
	public class DebugStartGameLogDump : MonoBehaviour, ILateWorldReadyListener
	{
		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			bool disabled = !this.dumpToLog;
			if (!disabled)
			{
				Debug.Log("Game Module: " + CachedManagerBehaviour<GameModuleRepository>.instance.currentModule.displayName);
				Debug.Log(string.Format("Tutorial Mode: {0}", ManagerBehaviour<TutorialManager>.instance.isTutorialActive));
				string msg = string.Format("Active Scenario: {0}", ManagerBehaviour<ScenarioManager>.instance.scenario);
				Debug.Log(msg);
				Debug.Log(string.Format("Assistant Enabled: {0}", ManagerBehaviour<GameParametersManager>.instance.world.assistant));
				this.LogUsingReflection("World Parameters", ManagerBehaviour<GameParametersManager>.instance.world);
				this.LogUsingReflection("Difficulty Parameters", ManagerBehaviour<GameParametersManager>.instance.difficulty);
			}
		}

		private void LogUsingReflection(string name, object obj)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("------- Start " + name + " --------");
			BindingFlags bindingFlags = BindingFlags.CreateInstance | BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public;
			// GetFields returns public instance fields, inherited ones included; properties are
			// not listed.
			foreach (FieldInfo fieldInfo in obj.GetType().GetFields(bindingFlags))
			{
				object value = fieldInfo.GetValue(obj);
				UnityEngine.Object unityObject = value as UnityEngine.Object;
				string valueText;
				// The (object) cast makes this a plain reference check that bypasses Unity's
				// overloaded null equality. Unity objects print their name, other values print
				// ToString, and null prints nothing after the colon.
				if ((object)unityObject != null)
				{
					valueText = unityObject.name;
				}
				else if (value != null)
				{
					valueText = value.ToString();
				}
				else
				{
					valueText = null;
				}
				stringBuilder.AppendLine(fieldInfo.Name + " : " + valueText);
			}
			stringBuilder.AppendLine("------- End " + name + " --------");
			Debug.Log(stringBuilder);
		}

		public bool dumpToLog = true;
	}
}
