/*
 * Resets the mod setup for a build. ResetBuild enables and disables the configured mods through
 * the shared ModLoader, then hooks a validation check. That check deletes the exported
 * user-scenarios mod folder when its version is below a set minimum. OnDestroy unhooks the check.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace ProjectAutomata
{
	public class ModsResetter : BuildResetter
	{
		public List<string> modsToEnable;
		public List<string> modsToDisable;
		public int minExportedScenariosVersion;
		public ScenarioExporter scenarioExporter;

		/// <summary>
		/// Passes every mod but the user-scenarios one. That mod fails when its version is older
		/// than minExportedScenariosVersion, for example version 2 against a minimum of 3, and its
		/// folder is deleted recursively first.
		/// </summary>
		bool ValidateExportedScenarios(ModDesc desc)
		{
			if (!string.Equals(desc.name, scenarioExporter.userScenariosModName, StringComparison.Ordinal))
				return true;

			if (desc.version < minExportedScenariosVersion)
			{
				Directory.Delete(scenarioExporter.GetExportedScenariosModPath(true), true);
				return false;
			}

			return true;
		}

		void OnDestroy()
		{
			CachedManagerBehaviour<ModLoader>.instance.validateMod -= ValidateExportedScenarios;
		}

		protected override string ResetKey =>
			$"{GetType().Name}.RESET_KEY";

		protected override void ResetBuild()
		{
			var modLoader = CachedManagerBehaviour<ModLoader>.instance;

			foreach (var mod in modsToEnable)
				modLoader.EnableMod(mod);

			foreach (var mod in modsToDisable)
				modLoader.DisableMod(mod);

			CachedManagerBehaviour<ModLoader>.instance.validateMod += ValidateExportedScenarios;
		}
	}
}
