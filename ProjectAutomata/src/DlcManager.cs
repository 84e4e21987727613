/*
 * Decides whether game content may load by checking each module's app id against the Galaxy API.
 */
using Galaxy.Api;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
	public static class DlcManager
	{
		/// <summary>
		/// Maps a module id to an app id. uint.MaxValue marks a module that loads with no DLC
		/// check, and Galaxy is asked about every other id.
		/// </summary>
		static readonly Dictionary<string, uint> APP_ID_TABLE = new Dictionary<string, uint>()
		{
			{ "92a10bbb-99f4-4aef-96e1-fdac26417c81", 0xffffffff }, // Rise of Industry Base Game
			{ "50d8d32f-4e87-4b6d-86a2-903d8149eb35", 0u } // Rise of Industry Airships Game Module (placeholder app id)
		};

		/// <summary>
		/// Compares a text file in streaming assets with the build's commit hash, ignoring case.
		/// Any read error counts as a mismatch.
		/// </summary>
		static bool DoLocalFileCheck(uint appId)
		{
			try
			{
				var commitId = File.ReadAllText(Application.streamingAssetsPath + "/2130");
				if (string.Equals(GameVersion.Get().commitHash, commitId, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			catch
			{

			}

			return false;
		}

		/// <summary>
		/// Returns false for an unknown id, a missing Galaxy apps interface or any exception from
		/// the query.
		/// </summary>
		public static bool CanLoadGameModule(GameModule module)
		{
			if (!APP_ID_TABLE.TryGetValue(module.id, out var appId))
			{
				return false;
			}

			if (appId == uint.MaxValue)
			{
				return true;
			}

			try
			{
				var app = GalaxyInstance.Apps();
				if (app == null)
				{
					return false;
				}

				return app.IsDlcInstalled(appId);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			return false;
		}

		public static bool CanLoadManifest(AssetManifest manifest)
		{
			// A manifest with no module needs no ownership check.
			if (manifest.gameModule == null)
				return true;

			return CanLoadGameModule(manifest.gameModule);
		}
	}
}
